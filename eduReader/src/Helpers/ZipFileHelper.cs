/*
 * Extracts a zip archive that is already stored in MediaItems or Assessments into a subfolder of
 * the same folder, named after the archive without its extension, and returns that subfolder's
 * path. Both methods walk the entries in the same way: skip entries that IsRelativeEntryPath
 * rejects, create each parent directory prefix once, skip directory entries, then copy the entry's
 * bytes into a file at its relative path. The assessment version first turns backslashes into
 * forward slashes, so archives that use Windows separators still produce folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using PCLStorage;

namespace eduReader.Helpers
{
    static class ZipFileHelper
    {
        public static async Task<string> ExtractZipFile(string ZipFileName)
        {
            IFolder Mediafolder = await StorageHelper.GetUserMediaFolder();

            // For example, "lesson.zip" is extracted into a folder named "lesson".
            string NewFolderName = Path.GetFileNameWithoutExtension(ZipFileName);

            // With OpenIfExists, extracting the same archive again reuses the folder.
            // ReplaceExisting below overwrites matching files, and other files already there are
            // kept.
            IFolder NewFolder = await Mediafolder.CreateFolderAsync(NewFolderName, CreationCollisionOption.OpenIfExists);

            // The archive has to be in MediaItems already; the name is looked up there, not
            // treated as a path.
            IFile file = await StorageHelper.GetMediaItemFile(ZipFileName);

            using (Stream zipStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                using (ZipArchive zip = new ZipArchive(zipStream))
                {
                    List<string> UsedFolders = new List<string>();

                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Skips entries whose names start with '/', are rooted, or contain a ".."
                        // segment, so that every file created stays under NewFolder.
                        if (!IsRelativeEntryPath(entry.FullName))
                        {
                            continue;
                        }

                        List<int> Folders = new List<int>(); //Used to store the length of all the folders in the entry

                        // Records the index of each '/' in order. For "img/a/b.png" the indexes
                        // are 3 and 5, which give the prefixes "img" and "img/a".
                        for (int n = 0; n < entry.FullName.Length; n++)
                        {
                            if (entry.FullName[n] == '/')
                            {
                                Folders.Add(n);
                            }
                        }

                        if (Folders.Count > 0)
                        {
                            foreach (int number in Folders)
                            {
                                string directoryName = entry.FullName.Substring(0, number);
                                // UsedFolders stops the same prefix from being created again when
                                // many entries share it. Because the indexes come in ascending
                                // order, a parent is always created before its children.
                                if (UsedFolders.IndexOf(directoryName) == -1)
                                {
                                    await NewFolder.CreateFolderAsync(directoryName, CreationCollisionOption.OpenIfExists);
                                    UsedFolders.Add(directoryName);
                                }
                            }

                        }

                        // Directory entries end in '/' and have no data; their folders were
                        // already created by the prefix loop.
                        if (entry.FullName.EndsWith("/"))
                        {
                            continue;
                        }

                        // Creates the file at the entry's relative path under NewFolder, replacing
                        // any file already there, and then copies the entry's bytes into it.
                        using (Stream outPutStream = await (await NewFolder.CreateFileAsync(entry.FullName, CreationCollisionOption.ReplaceExisting)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                        using (Stream entryStream = entry.Open())
                        {
                            await entryStream.CopyToAsync(outPutStream);
                        }

                    }

                    // Reached only after every entry has been handled. Any exception along the way
                    // propagates and may leave a partly extracted folder.
                    return NewFolder.Path;
                }
            }

        }

        /// <summary>
        /// Extract a downloaded assessment zip file
        /// </summary>
        /// <param name="ZipFileName"></param>
        /// <returns>The path of the extracted folder</returns>
        public static async Task<string> ExtractAssessmentZipFile(string ZipFileName)
        {
            IFolder Mediafolder = await StorageHelper.GetUserAssessmentFolder();

            string NewFolderName = Path.GetFileNameWithoutExtension(ZipFileName);

            IFolder NewFolder = await Mediafolder.CreateFolderAsync(NewFolderName, CreationCollisionOption.OpenIfExists);

            // The archive is looked up by name in the Assessments folder.
            IFile file = await StorageHelper.GetAssessmentItemFile(ZipFileName);

            using (Stream zipStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                using (ZipArchive zip = new ZipArchive(zipStream))
                {
                    List<string> UsedFolders = new List<string>();

                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string FullEntry = entry.FullName;
                        // Without this step a name such as "dir\file.xml" would have no '/'
                        // separators, so no folders would be made for it and the file would be
                        // created under that literal name.
                        FullEntry = FullEntry.Replace('\\', '/');

                        if (!IsRelativeEntryPath(FullEntry))
                        {
                            continue;
                        }

                        List<int> Folders = new List<int>(); //Used to store the length of all the folders in the entry

                        for (int n = 0; n < FullEntry.Length; n++)
                        {
                            if (FullEntry[n] == '/' || FullEntry[n] == '\\')
                            {
                                Folders.Add(n);
                            }
                        }

                        if (Folders.Count > 0)
                        {
                            foreach (int number in Folders)
                            {
                                string directoryName = FullEntry.Substring(0, number);
                                if (UsedFolders.IndexOf(directoryName) == -1)
                                {
                                    await NewFolder.CreateFolderAsync(directoryName, CreationCollisionOption.OpenIfExists);
                                    UsedFolders.Add(directoryName);
                                }
                            }

                        }

                        // Checked after normalization, so directory entries written with a
                        // trailing backslash are skipped as well.
                        if (FullEntry.EndsWith("/"))
                        {
                            continue;
                        }

                        // Writes to the normalized path, so the folders created above match where
                        // the file goes.
                        using (Stream outPutStream = await (await NewFolder.CreateFileAsync(FullEntry, CreationCollisionOption.ReplaceExisting)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                        using (Stream entryStream = entry.Open())
                        {
                            await entryStream.CopyToAsync(outPutStream);
                        }

                    }

                    return NewFolder.Path;
                }
            }

        }

        /// <summary>
        /// Returns false for any name that starts with '/', is rooted according to
        /// Path.IsPathRooted on the running platform, or has a segment equal to "..". For example,
        /// "a/../b" is rejected, while "a/..b" is accepted because its segment is "..b". An empty
        /// name splits into one empty segment and returns true.
        /// </summary>
        private static bool IsRelativeEntryPath(string entryName)
        {
            // Normalizes here as well, so a backslash form such as "..\x" is rejected even when
            // the caller passes the raw entry name.
            string normalized = entryName.Replace('\\', '/');
            if (normalized.StartsWith("/") || Path.IsPathRooted(normalized))
            {
                return false;
            }
            foreach (string segment in normalized.Split('/'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
