// Stand-in for PCLStorage: FileSystem.Current.LocalStorage is the app's data folder on the device
// (Environment.SpecialFolder.Personal, the folder the device launcher gives the app). Folders and files
// are plain System.IO paths; a missing file or folder throws, as the real one does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }
    public enum NameCollisionOption { ReplaceExisting }
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }
    public enum FileAccess { Read, ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IList<IFolder>> GetFoldersAsync();
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
        Task RenameAsync(string newName, NameCollisionOption collisionOption);
        Task MoveAsync(string newPath, NameCollisionOption collisionOption);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DeviceFileSystem();

        class DeviceFileSystem : IFileSystem
        {
            public IFolder LocalStorage => new FileSystemFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read)))
                return await reader.ReadToEndAsync();
        }
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public string Name { get; }
        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            // Like the other methods here, this does its I/O on the calling thread and returns a
            // finished task, whereas PCLStorage moves the work off the main thread first.
            var path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            var path = System.IO.Path.Combine(Path, name);
            // The check throws at the call, not in the returned task as PCLStorage's async method
            // does, and the cancellation token is not checked.
            if (!File.Exists(path))
                throw new FileNotFoundException("File does not exist: " + path);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            IList<IFile> files = Directory.GetFiles(Path).Select(p => (IFile)new FileSystemFile(p)).ToList();
            return Task.FromResult(files);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            // The option is ignored: an existing folder is kept with its contents, while
            // PCLStorage's ReplaceExisting deletes it first.
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Folder does not exist: " + path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            IList<IFolder> folders = Directory.GetDirectories(Path).Select(p => (IFolder)new FileSystemFolder(p)).ToList();
            return Task.FromResult(folders);
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            // As in GetFileAsync, this throws at the call rather than in the returned task.
            if (!File.Exists(Path))
                throw new FileNotFoundException("File does not exist: " + Path);
            File.Delete(Path);
            return Task.FromResult(true);
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption)
        {
            return MoveAsync(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName), collisionOption);
        }

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption)
        {
            File.Delete(newPath);
            File.Move(Path, newPath);
            Path = newPath;
            return Task.FromResult(true);
        }
    }
}
