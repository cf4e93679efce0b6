/*
 * Downloads building JSON by id, caches each building as a file in isolated storage and keeps a
 * map of id to last-modified date so that cached buildings are downloaded again only when the
 * server reports a newer date. Requests run one at a time: BeginGetBuildings fills a queue,
 * CheckDownloadingQueue clears the busy flag and hands the box nearest MapCenter to
 * GetBuildingById, and each callback or offline branch ends by calling CheckDownloadingQueue
 * again. A known building is checked with a headers request while online or read from its file
 * while offline; an unknown one is fully downloaded. The date map is written to disk when the
 * queue empties or when the application is deactivated with unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using Microsoft.Phone.Shell;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Helpers;
using CydeNo.OneWorld.Venue.ViewModels;

namespace CydeNo.OneWorld.Venue.Service
{
    internal class VenueService
    {
        #region Constants and Fields

        /// <summary>
        /// Folder in isolated storage holding one "&lt;id&gt;.json" file per building and the dates
        /// file.
        /// </summary>
        internal const string VenueBldDir = "VenueBld";
        private const string BldsLastModDatesFileName = VenueBldDir + @"/bld_lmd.json";
        private readonly BuildingsIndexManager indexManager;
        /// <summary>
        /// Format string whose {0} is replaced by the building id for both header and full
        /// requests.
        /// </summary>
        private readonly string jsonUriTemplate;

        /// <summary>
        /// Boxes waiting to be fetched; additions and removals take queueLocker.
        /// </summary>
        private readonly List<BuildingBox> downloadingQueue = new List<BuildingBox>();
        private readonly object queueLocker = new object();

        /// <summary>
        /// Building id to BuildingInfo (the box and its Last-Modified date); null until
        /// GetBuildingsLastModifiedDates first runs, which leaves it non-null.
        /// </summary>
        private Dictionary<string, BuildingInfo> buildingsInfo;
        /// <summary>
        /// True while a request is in flight; GetBuildingById queues boxes instead while it is set,
        /// and only CheckDownloadingQueue clears it.
        /// </summary>
        private bool buildingIsDownloading;
        /// <summary>
        /// Set when buildingsInfo gains an entry that is not yet saved; deactivation saves only
        /// while this is true.
        /// </summary>
        private bool buildingsAreUpdated;

        #endregion

        #region Constructors and Destructors

        internal VenueService()
        {
            jsonUriTemplate = ServiceHelper.JsonUriTemplate;

            // The lambda receives the instance given to the listener as i and calls its
            // deactivation handler.
            var deactivatedListener = new WeakEventListener<VenueService, object, DeactivatedEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnApplicationDeactivated()
            };
            PhoneApplicationService.Current.Deactivated += deactivatedListener.OnEvent;
            
            indexManager = new BuildingsIndexManager(jsonUriTemplate);
            indexManager.GetIndexCompleted += OnGetIndexCompleted;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the Building as sender, not this service.
        /// </summary>
        public event EventHandler GetBuildingByIdCompleted;
        /// <summary>
        /// Raised with the failed BuildingBox as sender.
        /// </summary>
        public event EventHandler GetBuildingByIdFailed;
        public event EventHandler GetIndexBoundingBoxFileCompleted;

        #endregion

        #region Public Properties

        public int DownloadingQueueLength
        {
            get
            {
                return downloadingQueue == null ? 0 : downloadingQueue.Count;
            }
        }

        internal GeoCoordinate MapCenter { get; set; }

        internal BuildingsIndexManager IndexManager { get { return indexManager; } }
        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the whole queue with the given boxes, then starts the nearest one or, for an
        /// empty list, saves the dates.
        /// </summary>
        public void BeginGetBuildings(List<BuildingBox> boxes)
        {
            lock (queueLocker)
            {
                downloadingQueue.Clear();
                foreach (BuildingBox box in boxes)
                {
                    downloadingQueue.Add(box);
                }
            }

            CheckDownloadingQueue();
        }

        /// <summary>
        /// When busy, the box is queued once, using List.Contains and so the BuildingBox equality;
        /// otherwise the request is built here and is used only if the id is known or unknown as
        /// decided below.
        /// </summary>
        public void GetBuildingById(BuildingBox box)
        {
            if (!buildingIsDownloading)
            {
                buildingIsDownloading = true;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(jsonUriTemplate, box.Id));
                
                // Loads the date map lazily on the first request so the ContainsKey check below
                // has a dictionary.
                if (buildingsInfo == null)
                {
                    GetBuildingsLastModifiedDates();
                }

                if (buildingsInfo.ContainsKey(box.Id))
                {
                    if (NetworkConnectivityService.Current.CurrentNetworkMode
                        == NetworkConnectivityService.NetworkMode.Online)
                    {
                        // The request and box travel in a two-item list that the callback unpacks
                        // by index.
                        ServiceHelper.BeginGetHeadersResponce(request,
                                                              GetBuildingHeadersCallback,
                                                              new List<object> { request, box });
                    }
                    else
                    {
                        // Offline: the cached file is used as is and the queue advances at once,
                        // without a network call.
                        GetBuildingFromFile(box);
                        CheckDownloadingQueue();
                    }
                }
                else
                {
                    // Unknown id: the full zipped building is downloaded and its date recorded in
                    // the callback.
                    ServiceHelper.BeginGetZippedResponce(request,
                                                         GetBuildingByIdCallback,
                                                         new List<object> { request, box });
                }
            }
            else
            {
                lock (queueLocker)
                {
                    if (!downloadingQueue.Contains(box))
                    {
                        downloadingQueue.Add(box);
                    }
                }
            }
        }

        public void BeginGetIndexBoundingBoxes()
        {
            indexManager.BeginGetIndex();
        }

        #endregion

        #region Methods

        /// <summary>
        /// For id "42" this gives "VenueBld/42.json".
        /// </summary>
        private static string GetBuildingPath(string id)
        {
            return VenueBldDir + @"/" + id + ".json";
        }

        /// <summary>
        /// Finishes a full download: parses the building, saves the same bytes as its cache file,
        /// records its date, clears its tiles and raises GetBuildingByIdCompleted.
        /// </summary>
        private void GetBuildingByIdCallback(IAsyncResult ar)
        {
            List<object> parameters = ar.AsyncState as List<object>;

            if (parameters != null && parameters.Count == 2)
            {
                HttpWebRequest request = (HttpWebRequest)parameters[0];
                BuildingBox box = (BuildingBox)parameters[1];

                if (request != null && box != null)
                {
                    HttpWebResponse webResponse = null;
                    Stream responseStream = null;

                    try
                    {
                        webResponse = (HttpWebResponse)request.EndGetResponse(ar);
                        // A non-OK status returns from inside the try, so the finally closes the
                        // response and neither event is raised.
                        if (webResponse.StatusCode != HttpStatusCode.OK)
                        {
                            return;
                        }

                        string lastModifiedStr = webResponse.Headers["Last-Modified"];
                        DateTime lastModifiedDate;
                        // A missing or unparsable Last-Modified header skips the building
                        // entirely, raising no event, because the date is what later header checks
                        // compare against.
                        if (DateTime.TryParse(lastModifiedStr, out lastModifiedDate))
                        {
                            responseStream = ServiceHelper.GetZippedResponseStream(webResponse);
                            Building building = ServiceHelper.DeserializeJson<Building>(responseStream);
                            CheckBoundingBox(building, box);

                            // Deserializing consumed the stream, so it is rewound to write the
                            // identical bytes to the cache file.
                            responseStream.Seek(0, SeekOrigin.Begin);
                            // The date entry is recorded only after a successful save, so a failed
                            // save leaves the old entry or none and the building is checked again
                            // on its next request.
                            if (ServiceHelper.SaveToJsonFile(responseStream, GetBuildingPath(building.Id)))
                            {
                                // ReSharper disable PossibleNullReferenceException
                                buildingsInfo[building.Id] = new BuildingInfo(box, lastModifiedDate);
                                // ReSharper restore PossibleNullReferenceException
                                buildingsAreUpdated = true;
                                // The building's data changed, so its cached tiles are cleared.
                                TilesHelper.ClearTileCache(building);
                            }

                            if (GetBuildingByIdCompleted != null)
                            {
                                GetBuildingByIdCompleted(building, EventArgs.Empty);
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // Any exception, including a failed parse or save, reports the box as
                        // failed.
                        if (GetBuildingByIdFailed != null)
                        {
                            GetBuildingByIdFailed(box, EventArgs.Empty);
                        }
                    }
                    finally
                    {
                        if (webResponse != null)
                        {
                            webResponse.Close();
                        }

                        if (responseStream != null)
                        {
                            responseStream.Close();
                        }
                    }
                }
            }

            // Advances the queue after success, failure or an unusable response.
            CheckDownloadingQueue();
        }

        // ReSharper disable once InconsistentNaming
        private void GetBuildingHeadersCallback(IAsyncResult ar)
        {
            // Finishes the freshness check for a cached building, either starting a full download
            // or falling back to the cached file.
            List<object> parameters = ar.AsyncState as List<object>;

            if (parameters != null && parameters.Count == 2)
            {
                HttpWebRequest request = (HttpWebRequest)parameters[0];
                BuildingBox box = (BuildingBox)parameters[1];

                if (request != null && box != null)
                {
                    try
                    {
                        using (HttpWebResponse webResponse = (HttpWebResponse)request.EndGetResponse(ar))
                        {
                            if (webResponse.StatusCode == HttpStatusCode.OK)
                            {
                                string lastModifiedStr = webResponse.Headers["Last-Modified"];
                                DateTime lastModifiedDate;
                                // Example: stored date 1 March and server date 5 March gives a
                                // newer date, so the building is downloaded again; equal or older
                                // dates use the file.
                                if (DateTime.TryParse(lastModifiedStr, out lastModifiedDate)
                                    && buildingsInfo.ContainsKey(box.Id)
                                    // ReSharper disable once PossibleNullReferenceException
                                    && buildingsInfo[box.Id].LastModifiedDate < lastModifiedDate)
                                {
                                    HttpWebRequest updateBldReq = (HttpWebRequest)WebRequest.Create(string.Format(jsonUriTemplate, box.Id));
                                    ServiceHelper.BeginGetZippedResponce(updateBldReq,
                                                                         GetBuildingByIdCallback,
                                                                         new List<object> { updateBldReq, box });
                                    // Returning here skips both the file load and the queue step,
                                    // because GetBuildingByIdCallback advances the queue when the
                                    // download ends.
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    { }
                    
                    // Reached for non-OK status, unparsable or not-newer dates, and any exception.
                    GetBuildingFromFile(box);
                }
            }

            CheckDownloadingQueue();
        }

        /// <summary>
        /// Without bounding points in the box and with at least one level, bounds and center come
        /// from the first level's outer area paths; otherwise, including a building with no levels,
        /// bounds come from the box.
        /// </summary>
        private void CheckBoundingBox(Building building, BuildingBox box)
        {
            if (box.BoundingPoints == null && building.Levels.Any())
            {
                BuildingViewModel.UpdateLevelCenter(building.Levels[0]);
                building.BoundingBox = PathHelper.GetBoundingBox(
                    building.Levels[0].OuterAreas.SelectMany(x => x.Paths).ToList());
                building.Center = building.Levels[0].Center;
            }
            else
            {
                building.BoundingBox = ServiceHelper.GetBoundingRectangle(box);
            }
        }

        /// <summary>
        /// If the file is missing or unreadable the load yields null and no event is raised for
        /// this box.
        /// </summary>
        private void GetBuildingFromFile(BuildingBox box)
        {
            Building building = ServiceHelper.LoadFromJsonFile<Building>(GetBuildingPath(box.Id));
            if (building != null)
            {
                CheckBoundingBox(building, box);
                if (GetBuildingByIdCompleted != null)
                {
                    GetBuildingByIdCompleted(building, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reloads the date map from disk, so entries not yet saved are replaced by the file
        /// contents before listeners are told.
        /// </summary>
        private void OnGetIndexBoundingBoxFileCompleted(bool newIndexFile = false)
        {
            GetBuildingsLastModifiedDates();

            if (this.GetIndexBoundingBoxFileCompleted != null)
            {
                // The sender is the index file's full name.
                this.GetIndexBoundingBoxFileCompleted(BuildingsIndexManager.FileFullName, EventArgs.Empty);
            }

            if (newIndexFile)
            {
                // Only a new index file can drop buildings, so tiles are cleared only then.
                ClearNotExistingTiles();
            }
        }

        /// <summary>
        /// The only place that clears the busy flag; an empty queue means the batch is done and the
        /// dates are saved.
        /// </summary>
        private void CheckDownloadingQueue()
        {
            buildingIsDownloading = false;
            if (downloadingQueue.Count > 0)
            {
                GetBuildingById(GetClosestBuilding());
            }
            else
            {
                SaveBuildingsLastModifiedDates();
            }
        }

        /// <summary>
        /// Picks the queued box whose MinLatitude/MinLongitude corner is nearest MapCenter and
        /// removes it; without MapCenter it takes the first. Strict comparison keeps the earlier
        /// box on ties, e.g. distances 3, 2, 2 pick the second.
        /// </summary>
        private BuildingBox GetClosestBuilding()
        {
            if (downloadingQueue == null || downloadingQueue.Count < 1)
            {
                return null;
            }

            var box = downloadingQueue[0];
            lock (queueLocker)
            {
                if (MapCenter != null)
                {
                    double minDist = double.MaxValue;

                    foreach (var b in downloadingQueue)
                    {
                        var dist = MapMathHelper.GetDistanceBetweenGeoCoordinates(MapCenter,
                            MapMathHelper.GetValidatedGeoCoordinate(b.MinLatitude, b.MinLongitude));
                        if (dist < minDist)
                        {
                            minDist = dist;
                            box = b;
                        }
                    }
                }
                downloadingQueue.Remove(box);
            }

            return box;
        }

        /// <summary>
        /// Falls back to an empty dictionary when the file is missing, deserializes to null or any
        /// storage call throws; the folder is created when no usable map was read from an existing
        /// file and no exception occurs.
        /// </summary>
        private void GetBuildingsLastModifiedDates()
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(BldsLastModDatesFileName))
                    {
                        using (IsolatedStorageFileStream file = store.OpenFile(BldsLastModDatesFileName, FileMode.Open))
                        {
                            buildingsInfo = ServiceHelper.DeserializeJson<Dictionary<string, BuildingInfo>>(file);
                            if (buildingsInfo != null)
                            {
                                return;
                            }
                        }
                    }
                    if (!store.DirectoryExists(VenueBldDir))
                    {
                        store.CreateDirectory(VenueBldDir);
                    }
                }
            }
            catch (Exception)
            { }

            buildingsInfo = new Dictionary<string, BuildingInfo>();
        }

        /// <summary>
        /// The dirty flag is cleared only on a successful save, so a failed save is retried at
        /// deactivation or the next empty queue.
        /// </summary>
        private void SaveBuildingsLastModifiedDates()
        {
            if (ServiceHelper.SaveToJsonFile(buildingsInfo, BldsLastModDatesFileName))
            {
                buildingsAreUpdated = false;
            }
        }

        #endregion

        #region Event Handling

        private void OnApplicationDeactivated()
        {
            if (buildingsAreUpdated)
            {
                SaveBuildingsLastModifiedDates();
            }
        }

        /// <summary>
        /// The bool argument tells whether a new index file was obtained.
        /// </summary>
        private void OnGetIndexCompleted(object sender, bool e)
        {
            this.OnGetIndexBoundingBoxFileCompleted(e);
        }

        /// <summary>
        /// For each building with a stored date whose id is no longer in the index, loads its
        /// cached JSON, sets its bounds from the stored box and clears its tiles; the date entries
        /// themselves stay in buildingsInfo.
        /// </summary>
        private void ClearNotExistingTiles()
        {
            List<BuildingBox> boxes = ServiceHelper.LoadFromJsonFile<List<BuildingBox>>(BuildingsIndexManager.FileFullName);
            if (boxes != null)
            {
                // ToDictionary throws ArgumentException if the index lists an id twice.
                Dictionary<string, BuildingBox> boxesDictionary = boxes.ToDictionary(box => box.Id);

                // The keys are copied to a list before the loop walks them.
                foreach (string id in buildingsInfo.Keys.ToList())
                {
                    if (!boxesDictionary.ContainsKey(id))
                    {
                        Building building = ServiceHelper.LoadFromJsonFile<Building>(GetBuildingPath(id));
                        if (building != null && buildingsInfo.ContainsKey(id))
                        {
                            building.BoundingBox = ServiceHelper.GetBoundingRectangle(buildingsInfo[id].Box);
                            TilesHelper.ClearTileCache(building);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
