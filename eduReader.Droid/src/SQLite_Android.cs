/*
 * Gives shared code a SQLite connection through Xamarin.Forms' DependencyService. The assembly
 * attribute below registers SQLite_Android as the implementation of ISQLite. Each GetConnection
 * call opens the fixed database file in the app's personal folder.
 */
using System;
using System.IO;
using eduReader.Helpers;
using SQLite;


[assembly: Xamarin.Forms.Dependency(typeof(eduReader.Droid.SQLite_Android))]
namespace eduReader.Droid
{
	/// <summary>
	/// Registered by the Dependency attribute, so the class needs the public parameterless
	/// constructor below.
	/// </summary>
	public class SQLite_Android : ISQLite
	{
		public SQLite_Android()
		{
		}

		public SQLiteConnection GetConnection()
		{
			var sqliteFilename = "draridor.db3";

			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			var path = System.IO.Path.Combine(documentsPath, sqliteFilename);
			// The second argument is sqlite-net's storeDateTimeAsTicks, so DateTime columns are
			// stored as tick counts. Each call returns a new connection that the caller owns.
			var conn = new SQLite.SQLiteConnection(path, true);

			// Return the database connection 
			return conn;
		}
	}
}
