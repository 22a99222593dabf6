/*
 * Pairs a quote string with a person string and has no behaviour.
 */
namespace eduReader.Models
{
    public class QouteObject
    {
        public string Qoute { get; set; }
        public string Person { get; set; }
    }
}
