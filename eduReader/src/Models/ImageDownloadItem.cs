/*
 * Pairs a location string with an image name and has no behaviour.
 */
namespace eduReader.Models
{
	public class ImageDownloadItem
	{
		public string Location { get; set; }
        public string ImageName { get; set; }
	}
}
