/*
 * Reads and manages the app's local files through PCLStorage, looking up the Books, Covers,
 * MediaItems, Assessments and Tmp subfolders by name under the local storage root. The static
 * constructor caches that root, and every lookup runs through it, except the cover methods, which
 * fetch the root again. Only CreateFolder makes folders; the other methods only look up folders
 * that already exist. Books are stored as stock code plus ".pdf". Cover lookups return a remote
 * URL and start a download of that image. The offline dictionary is parsed from an embedded JSON
 * resource. ZipFileHelper uses the media and assessment lookups to find archives before it
 * extracts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using System.IO;
using eduReader.Models;
using Newtonsoft.Json;
using System.Reflection;

namespace eduReader.Helpers
{
    static class StorageHelper
    {
		    /// <summary>
		    /// Set once, by the static constructor, to the local storage root; relative folder
		    /// names such as "Books" are resolved against it.
		    /// </summary>
		    private static IFolder UserLocalStorage { get; set; }
		
		    /// <summary>
		    /// The runtime runs this before the first use of any member, so UserLocalStorage is set
		    /// before any method reads it.
		    /// </summary>
		    static StorageHelper()
		    {
        UserLocalStorage = FileSystem.Current.LocalStorage;
		    }

        /// <summary>
        /// Get all downloaded books
        /// </summary>
        public static async Task<List<string>> GetAllDownloadedBooks()
        {
            try
            {
                IFolder folder = await UserLocalStorage.GetFolderAsync("Books");
                // Returns bare file names with their extension, such as "X123.pdf", not full
                // paths.
                return (await folder.GetFilesAsync()).Select(x => x.Name).ToList();
            }
            catch (Exception e)
            {
                // A bare throw rethrows the original exception and keeps its stack trace, so the
                // caller sees the real failure.
                throw;
            }

        }


        /// <summary>
        /// Check if book exists
        /// </summary>
        public static async Task<bool> CheckBookExists(string StockCode)
        {
            try
            {
                var folder = await UserLocalStorage.GetFolderAsync("Books");

                // For example, stock code "X123" is looked up as "X123.pdf".
                string itemname = StockCode + ".pdf";

                // Only a file match counts. A folder with that name, or no entry at all, gives
                // false.
                if (await folder.CheckExistsAsync(itemname) == ExistenceCheckResult.FileExists)
                {
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the folder where downloaded books live
        /// </summary>
        public static async Task<IFolder> GetUserBookFolder()
        {

                var folder = await UserLocalStorage.GetFolderAsync("Books");
                return folder;        

        }

        /// <summary>
        /// Get the location of a downloaded book
        /// </summary>
        public static async Task<string> GetUserBookItemLocation(string StockCode)
        {

            // Uses the same stock code plus ".pdf" naming as CheckBookExists, so a name that
            // reports as existing there resolves here.
            string itemname = StockCode + ".pdf";

            var folder = await UserLocalStorage.GetFolderAsync("Books");
            var file = await folder.GetFileAsync(itemname);

            // Returns the file's full path in storage, not just its name.
            return file.Path;
        }

        #region Cover Image Handling
        /// <summary>
        /// Return a string for the visual controls
        /// </summary>
        public static string GetCoverLocation(string ImageName)
        {
            // Holds exactly one item, the requested image, which the finally block passes to the
            // downloader.
            List<ImageDownloadItem> ImageItems = new List<ImageDownloadItem>();

            try
            {
                // Builds the remote address from a fixed base plus the image name, so "a.jpg"
                // becomes that base followed by "a.jpg"; no local file is checked.
                string imagelocation = @"http://www.publisher.example/images/PublisherProductImages/" + ImageName;

                ImageDownloadItem item = new ImageDownloadItem()
                {
                    ImageName = ImageName,
                    Location = imagelocation
                };

                ImageItems.Add(item);

                // The URL is worked out before the finally block runs, and the finally block still
                // runs before control returns to the caller.
                return imagelocation;
            }
            catch (Exception e)
            {
                throw;
            }

            finally
            {
                // Runs on every exit from the try, so each call to GetCoverLocation sends the
                // image to DownloadHelper.DownloadCoverImages.
                DownloadHelper.DownloadCoverImages(ImageItems);
            }
        }

        /// <summary>
        /// Remove all the cached cover image (during a logout or syncupdate)
        /// </summary>
        public static async Task<bool> RemoveAllCachedCoverImages()
        {
            try
            {
                // This local variable hides the static UserLocalStorage and points at the Covers
                // folder, not the storage root.
                IFolder UserLocalStorage = await FileSystem.Current.LocalStorage.GetFolderAsync("Covers");
                IList<IFile> files = await UserLocalStorage.GetFilesAsync();

                foreach (IFile file in files)
                {
                    // Deletes run one after another. If one fails, the files already deleted stay
                    // gone and the method returns false.
                    await file.DeleteAsync();
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing Covers folder or a failed delete, is reported as
                // false instead of being thrown.
                return false;
            }
        }


        /// <summary>
        /// Get all the downloaded covers
        /// </summary>
        public static async Task<IList<IFile>> GetAllDownloadedCovers()
        {

            try
            {
                IFolder folder = await UserLocalStorage.GetFolderAsync("Covers");

                // Returns the PCLStorage file objects themselves, not just names as the book and
                // media listings do.
                return await folder.GetFilesAsync();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        #endregion

        #region MediaItem Handling
        /// <summary>
        /// Get the folder where downloaded media items live
        /// </summary>
        public static async Task<IFolder> GetUserMediaFolder()
        {

            var folder = await UserLocalStorage.GetFolderAsync("MediaItems");
            return folder;

        }

        /// <summary>
        /// Get the IFile item to use as a stream as part of the HTTPserver
        /// </summary>
        public static async Task<IFile> GetMediaItemFile(string FileName)
        {

            // Goes through GetUserMediaFolder, so the MediaItems folder name is written once for
            // the media methods.
            var folder = await GetUserMediaFolder();

            var file = await folder.GetFileAsync(FileName);
            return file;
        }

        /// <summary>
        /// Check the location of the media item
        /// </summary>
        public static async Task<bool> CheckMediaItemFileLocation(string FileName)
        {
            IFolder userfolder = await GetUserMediaFolder();
            // As with books, a folder with this name does not count as existing.
            if (await userfolder.CheckExistsAsync(FileName) == ExistenceCheckResult.FileExists)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get the stored media items
        /// </summary>
        public static async Task<List<string>> GetAllStoredMediaItems()
        {
            IFolder folder = await GetUserMediaFolder();            
            // Returns bare file names, including any zip archives and extracted folders' siblings
            // at the top level only.
            return (await folder.GetFilesAsync()).Select(x => x.Name).ToList();
        }


        /// <summary>
        /// Get the media item locaition
        /// </summary>
        public static async Task<string> GetMediaItemFileLocation(string FileName)
        {
            var folder = await GetUserMediaFolder();
            // Looks up the named file inside MediaItems; the name must include its extension as
            // stored.
            var Check = await folder.GetFileAsync(FileName);

            string FileContent = await Check.ReadAllTextAsync();

            // Returns the file's full storage path once the text read above has finished.
            return Check.Path;
        }

        public static void DeleteMediaFile(string Location, string MediaType)
        {
            // Keeps the slash, so "a/b/c.mp4" gives "/c.mp4". With no '/', LastIndexOf returns -1
            // and Substring throws ArgumentOutOfRangeException.
            string fileName = Location.Substring(Location.LastIndexOf('/'));

            switch (MediaType)
            {
                case "VIDEO": 
                   break;
                case "IMAGE": 
                   break;
                case "HTML": 
                   break;
                case "AUDIO": 
                   break;
            }

        }
        #endregion

        #region OfflineDictionary
        /// <summary>
        /// Read the offline dictionary file into memory
        /// </summary>
        public static List<DictionaryDefinition> ReadOfflineDictionaryFiles()
        {
            // Uses the assembly that contains StorageHelper, so the dictionary must be embedded in
            // that assembly.
            var assembly = typeof(StorageHelper).GetTypeInfo().Assembly;
            // The name must match the manifest resource name exactly. If it doesn't,
            // GetManifestResourceStream returns null and the StreamReader constructor throws
            // ArgumentNullException.
            using (Stream stream = assembly.GetManifestResourceStream("eduReader.dict.json"))
            {
                string s = "";
                using (var reader = new StreamReader(stream))
                {
                    s = reader.ReadToEnd();
                }

                // Expects a JSON array of objects with short keys w, d and l, for example
                // {"w":"cat","d":"a small animal","l":"en"}, which are mapped to Word, Description
                // and Language.
                List<OfflineDictionaryWords> temp = JsonConvert.DeserializeObject<List<OfflineDictionaryWords>>(s);
                List<DictionaryDefinition> Words = new List<DictionaryDefinition>();
                foreach (OfflineDictionaryWords word in temp)
                {
                    DictionaryDefinition def = new DictionaryDefinition
                    {
                        Word = word.w,
                        Description = word.d,
                        Language = word.l
                    };
                    Words.Add(def);
                    def = null;
                }

                // Each call reads and parses the whole resource again and builds a new list;
                // nothing is cached.
                return Words;
            }

        }
        #endregion

        #region Assessments
        /// <summary>
        /// Check for the SFG file existing
        /// </summary>
        public static async Task<bool> CheckForDownloadedAssessment(string FileName)
        {
            // FileName must include its extension, because it is matched exactly against the names
            // in the Assessments folder.
            var checkfolder = await GetUserAssessmentFolder();
            if (await checkfolder.CheckExistsAsync(FileName) == ExistenceCheckResult.FileExists)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Get the IFile item to use as a stream as part of the HTTPserver
        /// </summary>
        public static async Task<IFile> GetAssessmentItemFile(string FileName)
        {

            var folder = await GetUserAssessmentFolder();

            var file = await folder.GetFileAsync(FileName);
            return file;
        }

        /// <summary>
        /// Get the folder where downloaded assessments live
        /// </summary>
        public static async Task<IFolder> GetUserAssessmentFolder()
        {

            var folder = await UserLocalStorage.GetFolderAsync("Assessments");
            return folder;

        }

        /// <summary>
        /// List all the downloaded assessments
        /// </summary>
        public static async Task<List<string>> GetAllDownloadedAssessments()
        {
            try
            {
                // Looks up the same Assessments folder as GetUserAssessmentFolder, but by its
                // literal name.
                IFolder folder = await UserLocalStorage.GetFolderAsync("Assessments");
                return (await folder.GetFilesAsync()).Select(x => x.Name).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
        }
        #endregion

        #region General Helpers

        /// <summary>
        /// Create a folder in the root local directory  
        /// </summary>
        public static async Task<bool> CreateFolder(string FolderName)
        {
            try
            {

                // OpenIfExists makes a repeat call for an existing folder succeed and keep its
                // contents. Failures are rethrown, so the method never returns false.
                await UserLocalStorage.CreateFolderAsync(FolderName, CreationCollisionOption.OpenIfExists);
                return true;
            }

            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Return the user app 'Tmp' folder
        /// </summary>
        public static async Task<IFolder> GetUserTmpFolder()
        {
                return await UserLocalStorage.GetFolderAsync("Tmp");
        }


        /// <summary>
        /// async void means callers cannot await this method. Exceptions from the awaited calls are
        /// caught below and dropped.
        /// </summary>
        public static async void ListStoredBooks()
        {
            try
            {
                IFolder folder = await UserLocalStorage.GetFolderAsync("Books");
                IList<IFile> files = await folder.GetFilesAsync();

                foreach (IFile file in files)
                {
                }

            }

            catch (Exception e)
            {

            }
        }



        public static async void ListStoredMediaItems()
        {

            try
            {

                var folder = await GetUserMediaFolder();
                IList<IFile> files = await folder.GetFilesAsync();
                foreach (IFile file in files)
                {
                    // Opens each media file for reading and closes it at once. A file that cannot
                    // be opened ends the loop, and the exception is swallowed.
                    using (var openfile = await file.OpenAsync(PCLStorage.FileAccess.Read)) { }
                }

            }

            catch (Exception e)
            {

            }
        }


        public static async void ListStoredCoverImages()
        {

            try
            {


                // Like RemoveAllCachedCoverImages, this looks up Covers through a local variable
                // that hides the static root.
                IFolder UserLocalStorage = await FileSystem.Current.LocalStorage.GetFolderAsync("Covers");
                IList<IFile> files = await UserLocalStorage.GetFilesAsync();

                foreach (IFile file in files)
                {
                    // Writes each cover file name to the console, one per line.
                    Console.WriteLine(file.Name);
                }
            }

            catch (Exception e)
            {

            }
        }

        public static async void ListLocalStorageFolders()
        {

            try
            {

                IList<IFolder> files = await UserLocalStorage.GetFoldersAsync();

            }

            catch (Exception e)
            {

            }
        }


        public static async void ListOutAllLocalItems()
        {

            try
            {

                // Lists only the folders directly under the storage root, not their contents.
                var folder = await UserLocalStorage.GetFoldersAsync();

                foreach (var f in folder)
                {
                    // Writes each top-level folder name to the console, for example "Books" or
                    // "Covers" when those folders exist.
                    Console.WriteLine(f.Name);
                }

            }

            catch (Exception e)
            {

            }

        }




        #endregion

    }
}
