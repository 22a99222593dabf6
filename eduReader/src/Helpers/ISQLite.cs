/*
 * Defines a single call that returns an open SQLite connection.
 */
using SQLite;

namespace eduReader.Helpers
{
    public interface ISQLite
   {
       SQLiteConnection GetConnection();
   }
}
