/*
 * Defines the name-and-path storage location that Downloader reads from intent JSON.
 */
namespace eduReader.droid
{
    class HelperClass
    {
        public class StorageLocationClass
        {
            public string Name;
            public string Path;
        }
    }
}
