/*
 * A SQLite row tying a licence id and a stock code to a password; all three columns are NOT NULL.
 */
using SQLite;

namespace eduReader.Models
{
    public class PCache
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public int LicenceId { get; set; }

        [NotNull]
        public string StockCode { get; set; }

        [NotNull]
        public string Password { get; set; }
    }
}
