/*
 * Pairs a location string with a password string and has no behaviour.
 */
namespace eduReader.Models
{
	public class DownloadResponse
	{
		public string Location { get; set; }
		public string Password { get; set; }
	}
}
