/*
 * A SQLite row for one media item: Id and FK_PublisherId are ordinary columns next to OfflineId,
 * the local key that SQLite assigns automatically, and the rest are descriptive strings.
 */
using SQLite;

namespace eduReader.Models
{
    public class PublisherMedia
    {
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }
		public int Id { get; set; }
		public int FK_PublisherId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CopyrightLink { get; set; }
        public string Copyright { get; set; }
        public string Tags { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string ThumbnailLocation { get; set; }
        public string GalleryItems { get; set; }
    }
}
