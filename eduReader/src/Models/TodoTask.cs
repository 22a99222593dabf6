/*
 * A SQLite task row holding detail text, a numeric priority and its name, a creation time and a
 * completion flag.
 */
using System;

using SQLite;

namespace eduReader.Models
{
	public class TodoTask
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public string Detail { get; set; }

		public int PriotityLevel { get; set; }
		public string PriorityName { get; set; }

		public DateTime DateCreated { get; set; }

		public bool IsComplete { get; set; }
	}
}
