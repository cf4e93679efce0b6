// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageFile: the application's store is a folder on disk.
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The application's isolated store, rooted in the folder named by PHONE_ISOLATED_STORAGE
    /// (default "IsolatedStorage" under the current directory).
    /// </summary>
    public sealed class IsolatedStorageFile : IDisposable
    {
        private IsolatedStorageFile()
        {
        }

        /// <summary>
        /// Full path of the store's folder, created when missing.
        /// </summary>
        public static string RootPath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
                return Directory.CreateDirectory(Path.GetFullPath(string.IsNullOrEmpty(folder) ? "IsolatedStorage" : folder)).FullName;
            }
        }

        public static bool IsEnabled
        {
            get { return true; }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        public long AvailableFreeSpace
        {
            get { return new DriveInfo(RootPath).AvailableFreeSpace; }
        }

        /// <summary>
        /// Maps a store path ("a\b.txt", "/a/b.txt") to the full path on disk.
        /// </summary>
        internal string FullPath(string path)
        {
            var relative = (path ?? "").Replace('\\', '/').TrimStart('/');
            var full = Path.GetFullPath(Path.Combine(RootPath, relative));
            if (!full.StartsWith(RootPath, StringComparison.Ordinal))
            {
                throw new IsolatedStorageException("Path is outside the isolated store: " + path);
            }
            return full;
        }

        public bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        public void DeleteFile(string file)
        {
            var full = FullPath(file);
            if (!File.Exists(full))
            {
                throw new IsolatedStorageException("Unable to delete file: " + file);
            }
            File.Delete(full);
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            File.Move(FullPath(sourceFileName), FullPath(destinationFileName));
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.ReadWrite, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(path, mode, access, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new IsolatedStorageFileStream(path, mode, access, share, this);
        }

        /// <summary>
        /// File names (without folder) matching a search pattern such as "logs\*" or "*.txt".
        /// </summary>
        public string[] GetFileNames(string searchPattern = "*")
        {
            string folder, pattern;
            SplitPattern(searchPattern, out folder, out pattern);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, pattern).Select(Path.GetFileName).ToArray()
                : new string[0];
        }

        public string[] GetDirectoryNames(string searchPattern = "*")
        {
            string folder, pattern;
            SplitPattern(searchPattern, out folder, out pattern);
            return Directory.Exists(folder)
                ? Directory.GetDirectories(folder, pattern).Select(Path.GetFileName).ToArray()
                : new string[0];
        }

        private void SplitPattern(string searchPattern, out string folder, out string pattern)
        {
            var normalized = (searchPattern ?? "*").Replace('\\', '/');
            var slash = normalized.LastIndexOf('/');
            folder = FullPath(slash < 0 ? "" : normalized.Substring(0, slash));
            pattern = slash < 0 ? normalized : normalized.Substring(slash + 1);
            if (pattern.Length == 0)
            {
                pattern = "*";
            }
        }

        public void Dispose()
        {
        }
    }
}
