/*
 * Holds two message payloads: a download's title, location and URL, and a finished download's URL
 * and file path.
 */
namespace eduReader.Messages
{
    public class Messages
    {
		public class DownloadMessage
		{
			public string VideoTitle;
			public object StoreLocation;
			public string Url;
		}

		public class DownloadFinishedMessage
		{
			public string Url { get; set; }
			public string FilePath { get; set; }
		}
	}
}
