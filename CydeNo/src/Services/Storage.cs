/*
 * Wraps the phone's isolated storage behind a set of static helpers: application settings,
 * transient tombstone state, cached live-tile images, and uploaded place images tracked in a JSON
 * index. The static constructor opens the settings and the file store, creates the three tile
 * folders, and purges expired images before any helper runs. Image and review records live in a
 * dictionary keyed by place id. It is loaded lazily from AllPlaceImages.json, cached in a static
 * field, and rewritten in full after every change. SaveImage frees space by evicting whole places,
 * oldest first, through the same index before writing.
 */
namespace CydeNo.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using Microsoft.Phone.Shell;
    using CydeNo.Services.Entities.Place;

    /// <summary>
    /// Every member is static, so the static constructor runs on first access and must finish
    /// before any file or settings call.
    /// </summary>
    public class Storage 
    {
        /// <summary>
        /// Key that was used in IsolatedStorageSettings earlier
        /// </summary>
        public const string StateStorageKey = "PersistedState";

        ///<summary>
        ///Tile Cache Directory under isostore
        ///</summary>
        private const string MapTilesCacheDirectory = "/Shared/ShellContent/CydeNoMapTiles";
        /// <summary>
        /// Tile images go under /Shared/ShellContent because the platform's live tiles can only
        /// load local images through isostore: URIs from that folder.
        /// </summary>
        private const string ExploreTilesCacheDirectory = "/Shared/ShellContent/CydeNoExploreTiles";
        private const string PlaceTilesCacheDirectory = "/Shared/ShellContent/CydeNoPlaceTiles";
        /// <summary>
        /// Copy buffer of 51200 bytes (50 × 1024) used by both tile and image writes.
        /// </summary>
        private const int IoBufferSize = 51200;
        /// <summary>
        /// Index file in the store root that holds every PlaceUploadedInfo as a JSON array.
        /// </summary>
        private const string AllPlaceImagesFileName = "AllPlaceImages.json";
        /// <summary>
        /// Images whose DateAdded is this many whole days old or more are deleted by
        /// CleanupOldImages at startup.
        /// </summary>
        private const int PhotoLifetimeDays = 3;

        /// <summary>
        /// File store used by tile and image operations; other helpers open their own store
        /// instance.
        /// </summary>
        private static readonly IsolatedStorageFile Store;
        /// <summary>
        /// Application-wide key/value settings; changes reach disk when Save is called on
        /// deactivation or closing.
        /// </summary>
        private static readonly IsolatedStorageSettings PersistentStore;

        // dictionary used to store all the place id's
        private static Dictionary<string, PlaceUploadedInfo> allImageDataDict;
        /// <summary>
        /// After each save it holds the same dictionary instance as allImageDataDict; it is read
        /// only when a later load hits unparsable JSON.
        /// </summary>
        private static Dictionary<string, PlaceUploadedInfo> backupPlaceImageInfoDictionary;

        // mutex object
        private static readonly object ImageDictionaryStorageLock = new object();

        /// <summary>
        /// Each value picks a cache folder through TileFolderForType.
        /// </summary>
        public enum TileType
        {
            Map = 0,
            Explore = 1,
            Place = 2
        }

        /// <summary>
        /// Chooses whether RemoveContentFromPlace and PlaceContainsStoredId act on an image entry
        /// or on the last review.
        /// </summary>
        public enum UploadedType
        {
            Image,
            Review
        }

        /// <summary>
        /// A value type, so code that reads it from the dictionary gets a copy and must store it
        /// back after changing scalar fields; the ImagesInfo list itself is shared by reference.
        /// </summary>
        public struct PlaceUploadedInfo
        {
            public string PlaceId { get; set; }
            public long TotalImageBytes { get; set; }
            /// <summary>
            /// Kept newest first, because new entries are inserted at index 0.
            /// </summary>
            public List<UploadedImageInfo> ImagesInfo { get; set; }
            /// <summary>
            /// Only the most recent review is kept, so a new review replaces the old one.
            /// </summary>
            public ReviewContent LastReview { get; set; }
            /// <summary>
            /// Date of the newest image added; GetOldestPhotoAddedPlaceId compares places by it.
            /// </summary>
            public DateTime LastAddedImageDate { get; set; }
        }

        public struct UploadedImageInfo
        {
            public DateTime DateAdded { get; set; }
            public string ImageId { get; set; }
            public string FileName { get; set; }
            public long ImageByteSize { get; set; }
        }

        /// <summary>
        /// Order matters: Store must be set before CleanupOldImages, because removing images goes
        /// through RemoveImage, which uses Store.
        /// </summary>
        static Storage()
        {
            PersistentStore = IsolatedStorageSettings.ApplicationSettings;
            Store = IsolatedStorageFile.GetUserStoreForApplication();
            EnsureDirectoryExists(MapTilesCacheDirectory);
            EnsureDirectoryExists(ExploreTilesCacheDirectory);
            EnsureDirectoryExists(PlaceTilesCacheDirectory);
            // Runs once per process and deletes images older than PhotoLifetimeDays before any
            // caller reads the index.
            CleanupOldImages();
            // Settings are flushed to disk on both deactivation and closing so values set during
            // the session are not lost.
            PhoneApplicationService.Current.Deactivated += OnAppDeactivated;
            PhoneApplicationService.Current.Closing += OnAppClosing;
        }

        public static void EnsureDirectoryExists(string directoryName)
        {
            if (!Store.DirectoryExists(directoryName))
            {
                Store.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        /// Adds, overwrites or removes a setting in memory. A null value removes an existing key
        /// but is stored as null for a new key. Any exception from the settings object is
        /// swallowed.
        /// </summary>
        public static void SetPersistentKey(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "Key for persistent storage can't be null");
            }

            // No-op when settings are unavailable, matching GetPersistentKey, which then returns
            // null.
            if (PersistentStore == null)
            {
                return;
            }

            lock (PersistentStore)
            {
                try
                {
                    if (PersistentStore.Contains(key))
                    {
                        if (value == null)
                        {
                            PersistentStore.Remove(key);
                        }
                        else
                        {
                            PersistentStore[key] = value;
                        }
                    }
                    else
                    {
                        PersistentStore.Add(key, value);
                    }
                }
                catch (Exception) 
                {
                }
            }
        }

        /// <summary>
        /// Explicit returns the state from isolated storage
        /// </summary>
        public static Object GetState(){
            return GetPersistentKey(StateStorageKey);
        }

        /// <summary>
        /// Explicitly saves the state into isolated storage
        /// </summary>
        public static void SetState(Object state){
            SetPersistentKey(StateStorageKey, state);
        }

        /// <summary>
        /// Unlike the other settings helpers this one takes no lock and does not check
        /// PersistentStore for null.
        /// </summary>
        public static void ClearPersistentKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                PersistentStore.Remove(key);
            }
        }

        /// <summary>
        /// Returns null both when the key is missing and when reading it throws, so callers cannot
        /// tell those cases apart.
        /// </summary>
        public static object GetPersistentKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "Key for persistent storage can't be null");
            }

            if (PersistentStore == null)
            {
                return null;
            }

            object retval = null;
            lock (PersistentStore)
            {
                try
                {
                    retval = PersistentStore.Contains(key) ? PersistentStore[key] : null;
                }
                catch (Exception) { }
            }

            return retval;
        }

        /// <summary>
        /// The cast to T happens inside the try, so a type mismatch gives defaultValue; for example
        /// a stored int read as string returns defaultValue.
        /// </summary>
        public static T GetPersistentKey<T>(string key, T defaultValue = default(T))
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "Key for persistent storage can't be null");
            }

            if (PersistentStore == null)
            {
                return defaultValue;
            }

            lock (PersistentStore)
            {
                try
                {
                    if (PersistentStore.Contains(key))
                    {
                        return (T) PersistentStore[key];
                    }
                }
                catch (Exception) { }
            }

            return defaultValue;
        }

        public static bool ContainsPersistentKey(string key)
        {
            if (string.IsNullOrEmpty(key) || PersistentStore == null)
            {
                return false;
            }

            lock (PersistentStore)
            {
                try
                {
                    return PersistentStore.Contains(key);
                }
                catch (Exception) { }
            }

            return false;
        }

        /// <summary>
        /// Returns only string keys that begin with the prefix; for keys "tile_1", "tile_2" and 5,
        /// the prefix "tile" yields the first two. Returns null rather than an empty list for an
        /// empty prefix, missing settings or a failure.
        /// </summary>
        public static List<string> GetPersistentKeysThatStartWith(string startWith)
        {
            if (string.IsNullOrEmpty(startWith) || PersistentStore == null)
            {
                return null;
            }

            lock (PersistentStore)
            {
                try
                {
                    // Keys are enumerated as object because settings keys need not be strings, and
                    // non-string keys drop out at the null check.
                    List<string> keys = PersistentStore.Keys.Cast<object>()
                        .Select(key => new { key, s = key as string })
                        .Where(a => a.s != null && a.s.StartsWith(startWith))
                        .Select(a => a.key as string).ToList();
                    return keys;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// PhoneApplicationService.State survives tombstoning but not a full app close. A null key
        /// or null value is silently ignored.
        /// </summary>
        public static void SetTombstoneKey(string key, object value)
        {
            if (key == null || value == null) return;
            var phoneApplicationService = PhoneApplicationService.Current;
            if (phoneApplicationService.State.ContainsKey(key))
                phoneApplicationService.State[key] = value;
            else
                phoneApplicationService.State.Add(key, value);
        }

        public static void ClearTombstoneKey(string key)
        {
            var phoneApplicationService = PhoneApplicationService.Current;
            if (phoneApplicationService.State.ContainsKey(key))
                phoneApplicationService.State.Remove(key);
        }

        /// <summary>
        /// Treats the key as a file path in the isolated store and deletes that file if present; it
        /// does not touch PhoneApplicationService.State.
        /// </summary>
        public static void ClearTombstoneKeyFromIsolatedStorage(string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(key))
                {
                    store.DeleteFile(key);
                }
            }
        }

        /// <summary>
        /// The cast is not guarded, so a stored value of another type throws InvalidCastException.
        /// </summary>
        public static TValue GetTombstoneValue<TValue>(string key, TValue defaultValue)
        {
            var phoneApplicationService = PhoneApplicationService.Current;
            return phoneApplicationService.State.ContainsKey(key) ? (TValue)phoneApplicationService.State[key] : defaultValue;
        }

        public static bool ContainsKey(string key)
        {
            var phoneApplicationService = PhoneApplicationService.Current;
            return phoneApplicationService.State.ContainsKey(key);
        }

        public static Uri GetTileUri(TileType tile, string id){
            // For TileType.Map and id "a.png" this gives
            // isostore:/Shared/ShellContent/CydeNoMapTiles/a.png.
            string file = string.Format("isostore:{0}/{1}", TileFolderForType(tile), id);
            return new Uri(file, UriKind.Absolute);
        }

        public static bool CheckTileData(TileType tile, string id)
        {
            string file = string.Format("{0}/{1}", TileFolderForType(tile), id);
            return Store.FileExists(file);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; null means no cached file.
        /// </summary>
        public static Stream ReadTileData(TileType tile, string id)
        {
            string file = string.Format("{0}/{1}", TileFolderForType(tile), id);
            if(Store.FileExists(file)){
                return Store.OpenFile(file, FileMode.Open, FileAccess.Read);
            }
            return null;
        }

        public static void RemoveTileData(TileType tile, string id)
        {
            string file = string.Format("{0}/{1}", TileFolderForType(tile), id);
            try
            {
                if (Store.FileExists(file))
                {
                    Store.DeleteFile(file);
                }
            }
            catch (IsolatedStorageException)
            {
                // If another thread has the file open we get an exception,
                // but we don't care since this tile has expired and will be
                // updated.
            }
        }

        public static void RemoveAllTilesData(TileType tile)
        {
            string path = TileFolderForType(tile);
            // GetFileNames returns bare names, so the folder is prefixed again before each delete.
            foreach (var fileName in Store.GetFileNames(Path.Combine(path, "*.*")))
            {
                Store.DeleteFile(string.Format("{0}/{1}", path, fileName));
            }
        }

        /// <summary>
        /// Copies from the current position of data to its end, replacing any existing file.
        /// Returns the isostore: URI of the file, or null if anything fails.
        /// </summary>
        public static Uri WriteTileData(TileType tile, string id, Stream data )
        {
            string file = string.Format("{0}/{1}", TileFolderForType(tile), id);
            var buffer = new byte[IoBufferSize];
            try
            {
                using (var fileStream = Store.CreateFile(file))
                {
                    int readBytes;
                    while ((readBytes = data.Read(buffer, 0, IoBufferSize)) > 0)
                    {
                        fileStream.Write(buffer, 0, readBytes);
                    }
                    return new Uri(string.Format("isostore:{0}", file), UriKind.Absolute);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes every file in the tile folder whose bare name is not in exceptList; locking
        /// errors on individual files abort the rest of the sweep silently.
        /// </summary>
        public static void CleanTilesData(TileType tile, IList<string> exceptList)
        {
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string path = TileFolderForType(tile);
                    string[] fileNames = Store.GetFileNames(Path.Combine(path, "*.*"));
                    foreach (var fileName in fileNames.Where(file => !exceptList.Contains(file)))
                    {
                        Store.DeleteFile(string.Format("{0}/{1}", path, fileName));
                    }
                }
            }
            catch (IsolatedStorageException)
            {
            }
        }

        private static void OnAppDeactivated(object sender, DeactivatedEventArgs e)
        {
            try
            {
                PersistentStore.Save();
            }
            catch (Exception)
            {
            }
        }

        private static void OnAppClosing(object sender, ClosingEventArgs e)
        {
            try
            {
                PersistentStore.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
         /// Maps the type to the folder name.
         /// </summary>
         /// <param name="type">Tile type.</param>
         /// <returns></returns>
        private static string TileFolderForType(TileType type)
        {
            // An unknown enum value yields an empty folder, so the file path becomes "/id" at the
            // store root.
            switch (type)
            {
                case TileType.Map:
                    return MapTilesCacheDirectory;
                case TileType.Explore:
                    return ExploreTilesCacheDirectory;
                case TileType.Place:
                    return PlaceTilesCacheDirectory;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes only when the stream can seek and read. The old file is deleted first, the stream
        /// rewound, space freed if needed, and the copy skipped when space is still short.
        /// </summary>
        public static void SaveImage(string fileName, Stream imageStream)
        {
            fileName = GetCleanedFileName(fileName);
            if (imageStream != null && imageStream.CanSeek && imageStream.CanRead)
            {
                var buffer = new byte[IoBufferSize];
                if (Store.FileExists(fileName))
                {
                    try
                    {
                        Store.DeleteFile(fileName);
                    }
                    catch (Exception)
                    {

                    }
                }

                // Rewinds so the whole image is written even if the caller already read from the
                // stream.
                imageStream.Seek(0, SeekOrigin.Begin);

                // Eviction starts only when free space is at most the image length. For example, a
                // 200 KB image with 150 KB free evicts places until free space exceeds 200 KB or
                // nothing more can go.
                if (Store.AvailableFreeSpace <= imageStream.Length)
                {
                    var pic = LoadAllPlacesImageDictionary();
                    string placeId = GetOldestPhotoAddedPlaceId();
                    while (Store.AvailableFreeSpace <= imageStream.Length && !string.IsNullOrEmpty(placeId))
                    {
                        PlaceUploadedInfo info;
                        bool removedAny = false;
                        if (pic.TryGetValue(placeId, out info))
                        {
                            if (info.ImagesInfo != null)
                            {
                                // Each call removes ImagesInfo[0] from the shared list, so Count
                                // falls until the place has no images or a removal fails.
                                while (info.ImagesInfo.Count > 0 && RemoveContentFromPlace(placeId, info.ImagesInfo[0].ImageId, UploadedType.Image))
                                {
                                    removedAny = true;
                                }
                            }
                        }

                        // Stops when the chosen place yields nothing, otherwise the same place id
                        // would be picked again forever.
                        if (!removedAny)
                        {
                            break;
                        }

                        placeId = GetOldestPhotoAddedPlaceId();
                    }
                }

                // Strictly greater, so an image that would exactly fill the store is not written;
                // in that case nothing is written and no error is raised.
                if (Store.AvailableFreeSpace > imageStream.Length) {
                    try
                    {
                        using (var fileStream = Store.CreateFile(fileName))
                        {
                            int readBytes;
                            while ((readBytes = imageStream.Read(buffer, 0, IoBufferSize)) > 0)
                            {
                                fileStream.Write(buffer, 0, readBytes);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            
            }


        }

        /// <summary>
        /// The name is cleaned the same way as in SaveImage so both resolve to the same file; the
        /// caller disposes the stream.
        /// </summary>
        public static Stream ReadImage(string filename)
        {
            filename = GetCleanedFileName(filename);
            
            if (Store.FileExists(filename))
            {
                return Store.OpenFile(filename, FileMode.Open, FileAccess.Read);
            }

            return null;
        }

        public static void RemoveImage(string filename)
        {
            try
            {
                // Cleaned the same way as when the image was saved.
                filename = GetCleanedFileName(filename);
                if (Store.FileExists(filename))
                {
                    Store.DeleteFile(filename);
                }
            }
            catch (IsolatedStorageException)
            {
                // If another thread has the file open we get an exception,
                // but we don't care since this image has expired and will be
                // updated.
            }
        }

        /// <summary>
        /// Records an uploaded image for a place unless that upload id is already listed; the
        /// DateAdded of now drives expiry and eviction later.
        /// </summary>
        public static void SaveUploadedContentToPlaceList(string placeId, string uploadId, string filename, long filesize)
        {
            if (string.IsNullOrEmpty(placeId) || PlaceContainsStoredId(placeId, uploadId, UploadedType.Image))
            {
                return;
            }

            AddContentToAllPlacesDictionary(placeId, new UploadedImageInfo() {DateAdded = DateTime.Now, ImageByteSize = filesize, FileName = filename, ImageId = uploadId }, null);
        }

        /// <summary>
        /// The empty UploadedImageInfo has a null ImageId, so AddContentToAllPlacesDictionary
        /// updates only LastReview. Duplicates are detected by review.Id.
        /// </summary>
        public static void SaveUploadedContentToPlaceList(string placeId, string uploadId, ReviewContent review)
        {
            if (string.IsNullOrEmpty(placeId) || review == null || PlaceContainsStoredId(placeId, review.Id, UploadedType.Review))
            {
                return;
            }

            AddContentToAllPlacesDictionary(placeId, new UploadedImageInfo(), review);
        }

        /// <summary>
        /// When the place is missing, TryGetValue leaves the default struct, with null PlaceId,
        /// ImagesInfo and LastReview.
        /// </summary>
        public static PlaceUploadedInfo LoadStoredPlaceInfo(string placeId)
        {
            if (string.IsNullOrEmpty(placeId))
            {
                return new PlaceUploadedInfo();
            }

            PlaceUploadedInfo retval;
            var pic = LoadAllPlacesImageDictionary();
            pic.TryGetValue(placeId, out retval);

            return retval;
        }

        /// <summary>
        /// Returns file names newest first, or an empty list when the place has no images.
        /// </summary>
        public static List<string> LoadImageList(string placeId)
        {
            var retval = new List<string>();
            var pic = LoadAllPlacesImageDictionary();
            PlaceUploadedInfo info;
            if (pic.TryGetValue(placeId, out info) && info.ImagesInfo != null)
            {
                retval.AddRange(info.ImagesInfo.Select(imageInfo => imageInfo.FileName));
            }
            
            return retval;
        }

        /// <summary>
        /// For reviews only the last stored review is compared, so earlier review ids report false.
        /// </summary>
        public static bool PlaceContainsStoredId(string placeId, string uploadId, UploadedType type)
        {
            if (string.IsNullOrEmpty(placeId))
            {
                return false;
            }

            var pic = LoadAllPlacesImageDictionary();

            PlaceUploadedInfo info;
            if (pic.TryGetValue(placeId, out info))
            {
                if (type == UploadedType.Image && info.ImagesInfo != null)
                {
                    return info.ImagesInfo.Any(info1 => !string.IsNullOrEmpty(info1.ImageId) && info1.ImageId == uploadId);
                }
                if (type == UploadedType.Review && info.LastReview != null)
                {
                    return !string.IsNullOrEmpty(info.LastReview.Id) && info.LastReview.Id == uploadId;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when an image entry or the matching last review was removed. The dictionary
        /// is saved even when nothing matched.
        /// </summary>
        public static bool RemoveContentFromPlace(string placeId, string uploadId, UploadedType type)
        {
            if (string.IsNullOrEmpty(placeId) || string.IsNullOrEmpty(uploadId))
            {
                return false;
            }

            var pic = LoadAllPlacesImageDictionary();
            var removed = false;
            var needToSaveChanges = false;
            PlaceUploadedInfo info;

            if (pic.TryGetValue(placeId, out info))
            {
                if (type == UploadedType.Image)
                {
                    for (int i = 0; !removed && info.ImagesInfo != null && i < info.ImagesInfo.Count; i++)
                    {
                        var imageInfo = info.ImagesInfo[i];
                        if (imageInfo.ImageId == uploadId)
                        {
                            // Always true inside this branch, which ends the loop along with the
                            // break.
                            removed = info.ImagesInfo[i].ImageId == uploadId;
                            // Deletes the file before the entry goes, so the index never lists a
                            // file that was already unlinked.
                            RemoveImage(info.ImagesInfo[i].FileName);
                            info.ImagesInfo.RemoveAt(i--);
                            needToSaveChanges = true;

                            // Should be no need to check other files
                            break;
                        }
                    }
                }
                else if (type == UploadedType.Review && info.LastReview != null
                    && info.LastReview.Id == uploadId)
                {
                    // Changes only the local copy; the write-back below is what stores it.
                    info.LastReview = null;
                    needToSaveChanges = true;
                }
                

                // A place with no images and no review is dropped from the index instead of being
                // saved empty.
                if (IsPlaceInfoEmpty(info))
                {
                    pic.Remove(placeId);
                }
                else
                {
                    pic[placeId] = info;
                }
            }

            SavePlaceImageDictionary(pic);
            return needToSaveChanges;
        }

        /// <summary>
        /// Replaces the in-memory cache before writing, so the cache reflects dict even if the
        /// write fails and the exception is swallowed.
        /// </summary>
        private static void SavePlaceImageDictionary(Dictionary<string, PlaceUploadedInfo> dict)
        {
            lock (ImageDictionaryStorageLock)
            {
                try
                {
                    // set the current version to the current dictionary
                    allImageDataDict = dict;
                    // set the backup to the dictionary as well
                    backupPlaceImageInfoDictionary = dict;

                    // Only the values are serialized; keys are rebuilt from PlaceId on load.
                    var values = new PlaceUploadedInfo[dict.Count];
                    dict.Values.CopyTo(values, 0);

                    // we think here that there will be less than int.maxvalue in the dictionary
                    using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The old file is deleted so the new JSON never keeps trailing bytes from
                        // a longer earlier version.
                        if (storage.FileExists(AllPlaceImagesFileName))
                        {
                            storage.DeleteFile(AllPlaceImagesFileName);
                        }

                        using (var stream = storage.CreateFile(AllPlaceImagesFileName))
                        {
                            var serializer = new DataContractJsonSerializer(typeof(PlaceUploadedInfo[]));
                            serializer.WriteObject(stream, values);
                        }   
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Needs a place id plus either an image id or a review with a non-empty id; any other
        /// input is ignored.
        /// </summary>
        private static void AddContentToAllPlacesDictionary(string placeId, UploadedImageInfo newPhotoInfo, ReviewContent review)
        {
            if (String.IsNullOrEmpty(placeId) || 
                ((string.IsNullOrEmpty(newPhotoInfo.ImageId) && review == null) ||
                (review != null && string.IsNullOrEmpty(review.Id))))
            {
                return;
            }

            var placeImageDict = LoadAllPlacesImageDictionary();
            PlaceUploadedInfo info;
            
            // in case the info is already there for this placeId - remove it and add on updated version
            if (placeImageDict.TryGetValue(placeId, out info))
            {
                // Removing and then adding under the same key is the same as replacing the struct
                // copy with the updated one.
                placeImageDict.Remove(placeId);
            }
            else
            {
                // A new place starts with an empty list so the Insert below cannot hit null.
                info = new PlaceUploadedInfo { PlaceId = placeId, TotalImageBytes = 0, ImagesInfo = new List<UploadedImageInfo>() };
            }

            if (!string.IsNullOrEmpty(newPhotoInfo.ImageId))
            {
                // TotalImageBytes only grows here; removals elsewhere do not subtract.
                info.TotalImageBytes += newPhotoInfo.ImageByteSize;
                info.LastAddedImageDate = newPhotoInfo.DateAdded;
                // Inserted at index 0 to keep the list newest first.
                info.ImagesInfo.Insert(0, newPhotoInfo);
            }

            if (review != null)
            {
                info.LastReview = review;
            }

            placeImageDict.Add(placeId, info);

            SavePlaceImageDictionary(placeImageDict);
        }

        /// <summary>
        /// Returns the cached dictionary once loaded. When the file is missing it returns a new
        /// empty dictionary without caching it, so the next call checks the disk again.
        /// </summary>
        private static Dictionary<string, PlaceUploadedInfo> LoadAllPlacesImageDictionary()
        {
            if (allImageDataDict != null)
            {
                return allImageDataDict;
            }

            bool corruptedData = false;

            lock (ImageDictionaryStorageLock)
            {
                try
                {
                    using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!storage.FileExists(AllPlaceImagesFileName))
                        {
                            return new Dictionary<string, PlaceUploadedInfo>();
                        }

                        string json;

                        using (var fileStream = storage.OpenFile(AllPlaceImagesFileName, FileMode.Open))
                        using (var reader = new StreamReader(fileStream))
                        {
                            // The whole file is read as text, then re-encoded as UTF-8 for the
                            // serializer, so an empty file skips parsing.
                            json = reader.ReadToEnd();
                        }

                        // The cache is set before parsing, so a parse failure still leaves an
                        // empty cached dictionary.
                        allImageDataDict = new Dictionary<string, PlaceUploadedInfo>();

                        if (!string.IsNullOrEmpty(json))
                        {
                            var s = new DataContractJsonSerializer(typeof(PlaceUploadedInfo[]));
                            PlaceUploadedInfo[] arr;
                            try
                            {
                                arr = (PlaceUploadedInfo[]) s.ReadObject(
                                    new MemoryStream(Encoding.UTF8.GetBytes(json)));
                            }
                            catch (SerializationException)
                            {
                                // Unparsable JSON is flagged so the images listed in the in-memory
                                // backup can be cleared after the lock is released.
                                corruptedData = true;
                                arr = null;
                            }
                            
                            if (arr != null)
                            {
                                foreach (PlaceUploadedInfo p in arr)
                                {
                                    // When PlaceIds repeat in the file, the last entry wins.
                                    if (allImageDataDict.ContainsKey(p.PlaceId))
                                    {
                                        allImageDataDict.Remove(p.PlaceId);
                                    }

                                    allImageDataDict.Add(p.PlaceId, p);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any other failure, such as an I/O error, leaves an empty index instead of
                    // throwing to the caller.
                    allImageDataDict = new Dictionary<string, PlaceUploadedInfo>();
                }
            }

            // Remove corrupted data from isolated storage.
            try
            {
                // Runs outside the lock because RemoveContentFromPlace loads and saves the index
                // itself, and saving takes the same lock.
                if (corruptedData && backupPlaceImageInfoDictionary != null)
                {
                    foreach (PlaceUploadedInfo uploadedInfo in backupPlaceImageInfoDictionary.Values)
                    {
                        foreach (UploadedImageInfo imageInfo in uploadedInfo.ImagesInfo)
                        {
                            RemoveContentFromPlace(uploadedInfo.PlaceId, imageInfo.ImageId, UploadedType.Image);
                        }
                    }

                    backupPlaceImageInfoDictionary.Clear();
                }
            }
            catch (Exception) {}

            return allImageDataDict;
        }

        /// <summary>
        /// Strips backslashes and colons, so "C:\img\a.jpg" becomes "Cimga.jpg". A null or empty
        /// name gives an empty string.
        /// </summary>
        private static string GetCleanedFileName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                return fileName.Replace("\\", string.Empty).Replace(":", string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// A place is empty when it has no review and either no image list or an empty one.
        /// </summary>
        private static bool IsPlaceInfoEmpty(PlaceUploadedInfo info)
        {
            // no reviews and count of images is zero
            return (info.ImagesInfo == null && info.LastReview == null) ||
                   (info.ImagesInfo != null && info.ImagesInfo.Count == 0 && info.LastReview == null);
        }

        /// <summary>
        /// Picks the place whose newest image is oldest, comparing LastAddedImageDate against a
        /// start value of now. Returns an empty string when no place has images, which ends the
        /// eviction loop in SaveImage.
        /// </summary>
        private static string GetOldestPhotoAddedPlaceId()
        {
            var imageDict = LoadAllPlacesImageDictionary();

            string retval = string.Empty;
            var oldestDate = DateTime.Now;

            foreach (var info in imageDict.Values)
            {
                // Because the test is >=, a tie goes to whichever place is enumerated later.
                if (info.ImagesInfo != null && info.ImagesInfo.Count > 0 && oldestDate >= info.LastAddedImageDate)
                {
                    oldestDate = info.LastAddedImageDate;
                    retval = info.PlaceId;
                }
            }

            return retval;
        }

        /// <summary>
        /// Removals are gathered first and applied afterwards, because RemoveContentFromPlace can
        /// remove dictionary entries and changing a dictionary while enumerating it throws.
        /// </summary>
        private static void CleanupOldImages()
        {
            var dict = LoadAllPlacesImageDictionary();

            var removal = new List<KeyValuePair<string, string>>();

            // Remove all images older than PhotoLifetimeDays
            foreach (var placeInfo in dict.Values)
            {
                if (string.IsNullOrEmpty(placeInfo.PlaceId) || placeInfo.ImagesInfo == null)
                {
                    // An empty value marks a record to drop whole, since it has no usable place id
                    // or image list.
                    removal.Add(new KeyValuePair<string, string>(placeInfo.PlaceId, string.Empty));
                    continue;
                }

                // With PhotoLifetimeDays of 3, an image added 3.5 days ago is queued and one added
                // 2 days ago is kept.
                removal.AddRange(placeInfo.ImagesInfo.Select(t => new { t, diff = DateTime.Now.Subtract(t.DateAdded) })
                    .Where(a => a.diff.TotalDays >= PhotoLifetimeDays)
                    .Select(a => new KeyValuePair<string, string>(placeInfo.PlaceId, a.t.ImageId)));
            }

            foreach (var pair in removal)
            {
                if (string.IsNullOrEmpty(pair.Value))
                {
                    // This removal changes only the cached dictionary; it reaches disk when a
                    // later save writes the index.
                    dict.Remove(pair.Key);
                }
                else
                {
                    // Removing the image also deletes its file and saves the updated index.
                    RemoveContentFromPlace(pair.Key, pair.Value, UploadedType.Image);
                }
                
            }
        }
    }
}
