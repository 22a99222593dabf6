/*
 * A SQLite row holding a user name and a password, both NOT NULL, together with a remember-me
 * flag.
 */
using SQLite;

namespace eduReader.Models
{
    public class ULoginCache
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public string UserName { get; set; }

        [NotNull]
        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
