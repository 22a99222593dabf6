/*
 * Plain data for one dictionary entry, linked to a dictionary through FK_DictionaryID; it carries
 * no SQLite attributes.
 */
namespace eduReader.Models
{
    public class DictionaryDefinition
    {
        public int ID { get; set; }
        public int FK_DictionaryID { get; set; }
        public string Word { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public int FlagCount { get; set; }
        public string SALanguages { get; set; }
        public string TypeOfWord { get; set; }
    }
}
