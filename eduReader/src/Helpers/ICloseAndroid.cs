/*
 * Defines a single call that closes the app.
 */
namespace eduReader.Helpers
{
    public interface ICloseAndroid
    {
        void CloseApp();
    }
}
