/*
 * A SQLite row naming a product and an assessment, with the assessment's id and a page number.
 */
using SQLite;

namespace eduReader.Models
{
	public class UserAssessment
	{
		[PrimaryKey, AutoIncrement]
		public int OfflineId { get; set; }

		public string ProductName { get; set; }
		public string AssessmentName { get; set; }

		public int AssessmentId { get; set; }
		public int PageNumber { get; set; }
    }
}
