/*
 * Repeats PublisherMedia's descriptive fields, keyed by MediaItemId, and adds a page number, a
 * title that includes the page number, and an icon name; it carries no SQLite attributes.
 */
namespace eduReader.Models
{
    public class MediaItemPageDisplayType
    {
        public int MediaItemId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CopyrightLink { get; set; }
        public string Copyright { get; set; }
        public string Tags { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string ThumbnailLocation { get; set; }
        public string GalleryItems { get; set; }

        public int PageNumber { get; set; }
        public string TitleWithPageNumber { get; set; }
        public string IconName { get; set; }
    }
}
