/*
 * Defines a single call that returns a base URL as a string.
 */
namespace eduReader.Helpers
{
    public interface IBaseUrl
    {
        string Get();
    }
}
