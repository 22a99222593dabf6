/*
 * Holds three string properties and has no SQLite attributes or behaviour.
 */
namespace eduReader.Models
{
    public class OfflineDictionaryWords
    {

        public string w { get; set; }
        public string d { get; set; }
        public string l { get; set; }
    }
}
