/*
 * A SQLite row tying FK_MediaId and a media type to a stock code and a page number, under a local
 * automatic key.
 */
using SQLite;

namespace eduReader.Models
{
    public class PublisherMediaLink
    {
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }

        public int ID { get; set; }
        public string ContentName { get; set; }
        public string FK_ProdStockCode { get; set; }
        public int FK_MediaId { get; set; }
        public string MediaType { get; set; }
        public int PageNumber { get; set; }
    }
}
