/*
 * A SQLite row pairing a product stock code with a page number under an automatically assigned
 * key.
 */
using SQLite;

namespace eduReader.Models
{
    public class BookPagePositionCache
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string StockCode { get; set; }

        public int PageNumber { get; set; }
    }
}
