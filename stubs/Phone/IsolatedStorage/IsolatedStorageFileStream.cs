// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageFileStream: a file stream inside the store's folder.
namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : this(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, isf)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
            : this(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None, isf)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, FileShare share, IsolatedStorageFile isf)
            : base(Open(path, mode, isf), mode, access, share)
        {
        }

        /// <summary>
        /// Like the phone, a missing folder or a missing file opened for reading raises IsolatedStorageException.
        /// </summary>
        private static string Open(string path, FileMode mode, IsolatedStorageFile isf)
        {
            var full = (isf ?? IsolatedStorageFile.GetUserStoreForApplication()).FullPath(path);
            if (!Directory.Exists(Path.GetDirectoryName(full)) ||
                ((mode == FileMode.Open || mode == FileMode.Truncate) && !File.Exists(full)))
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream: " + path);
            }
            return full;
        }
    }
}
