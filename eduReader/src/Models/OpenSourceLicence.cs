/*
 * Describes one open-source component by its name, URL and licence string.
 */
namespace eduReader.Models
{
    public class OpenSourceLicence
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Licence { get; set; }
    }
}
