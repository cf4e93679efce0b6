// Stand-in for the PCLStorage library: the app's local folder over System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public enum ExistenceCheckResult
    {
        NotFound = 0,
        FileExists = 1,
        FolderExists = 2,
    }

    public enum FileAccess
    {
        Read = 0,
        ReadAndWrite = 1,
    }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    /// <summary>
    /// Entry point: <see cref="Current"/> gives the app's local storage folder.
    /// </summary>
    public sealed class FileSystem
    {
        private static readonly FileSystem Instance = new FileSystem();

        public static FileSystem Current
        {
            get { return Instance; }
        }

        /// <summary>
        /// The phone's isolated storage folder: PHONE_ISOLATED_STORAGE, or "IsolatedStorage" under
        /// the current directory.
        /// </summary>
        public IFolder LocalStorage
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
                if (string.IsNullOrEmpty(root))
                {
                    root = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "IsolatedStorage");
                }
                Directory.CreateDirectory(root);
                return new FileSystemFolder(root);
            }
        }
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + path);
                    case CreationCollisionOption.ReplaceExisting:
                        File.Create(path).Dispose();
                        break;
                }
            }
            else
            {
                File.Create(path).Dispose();
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new Exceptions.FileNotFoundException("File does not exist: " + path);
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FileExists);
            }
            return Task.FromResult(Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.None);
            return Task.FromResult(stream);
        }
    }
}

namespace PCLStorage.Exceptions
{
    /// <summary>
    /// Raised when a file asked for by name is not there.
    /// </summary>
    public class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
