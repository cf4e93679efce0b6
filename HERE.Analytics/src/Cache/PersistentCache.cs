using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HERE.Analytics.Model;
using PCLStorage;

namespace HERE.Analytics.Cache
{
    /// <summary>
    /// Keeps a list of items in one file of the app's local storage: the item count, then each
    /// item in its binary form.
    /// </summary>
    internal class PersistentCache<T> where T : class, IBinarySerializable
    {
        private readonly string _fileName;
        private readonly Func<BinaryReader, T> _read;

        /// <param name="fileName">File in the local storage folder.</param>
        /// <param name="read">Reads one item; null means the item was written in another layout.</param>
        public PersistentCache(string fileName, Func<BinaryReader, T> read)
        {
            _fileName = fileName;
            _read = read;
        }

        /// <summary>
        /// Returns the stored items, an empty list when nothing is stored. Reading stops at the
        /// first item of another layout, since what follows it cannot be told apart.
        /// </summary>
        public async Task<List<T>> GetAsync()
        {
            var items = new List<T>();
            IFolder folder = FileSystem.Current.LocalStorage;
            if (await folder.CheckExistsAsync(_fileName) != ExistenceCheckResult.FileExists)
            {
                return items;
            }

            IFile file = await folder.GetFileAsync(_fileName);
            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    T item = _read(reader);
                    if (item == null)
                    {
                        break;
                    }
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Replaces the stored items with <paramref name="items"/>.
        /// </summary>
        public async Task SetAsync(List<T> items)
        {
            IFolder folder = FileSystem.Current.LocalStorage;
            IFile file = await folder.CreateFileAsync(_fileName, CreationCollisionOption.ReplaceExisting);
            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(items.Count);
                foreach (T item in items)
                {
                    item.Serialize(writer);
                }
            }
        }
    }
}
