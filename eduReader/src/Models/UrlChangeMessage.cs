/*
 * A class with one integer property and no other members.
 */
namespace eduReader.Models
{
    public class UrlChangeMessage
    {
        public int GarbageFieldHere { get; set; }
    }
}
