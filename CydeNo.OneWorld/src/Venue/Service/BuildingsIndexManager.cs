using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Device.Location;
using System.Linq;
using Newtonsoft.Json;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Helpers;
using System.Threading;

namespace CydeNo.OneWorld.Venue.Service
{
    /// <summary>
    /// Keeps the building-box index sorted by latitude so visible-area lookups can binary search;
    /// the list is replaced whole on each load and never edited in place.
    /// </summary>
    internal class BuildingsIndexManager
    {
        /// <summary>
        /// Index files constants.
        /// </summary>
        private const string IndexLastModDateFileName = "VenueBld/index_lmd.json";

        private const string IndexFileName = "index_bb";

        /// <summary>
        /// The timer for delaying load of index file from web.
        /// </summary>
        private Timer indexFileTimer;

        /// <summary>
        /// Index file request calls counter.
        /// </summary>
        private int indexCallsCount;

        private const int IndexCallsMaxCount = 3;

        /// <summary>
        /// The URI of zipped and modified index file.
        /// </summary>
        private readonly string indexUri;

        /// <summary>
        /// List of BuildingBox objects for all buildings.
        /// </summary>
        private List<BuildingBox> buildingBoxes;

        /// <summary>
        /// index file last modified date.
        /// </summary>
        private DateTime lastModifiedDate;

        public BuildingsIndexManager(string indexUriTemplate)
        {
            // The template receives the base file name with no extension, while the local cache
            // uses FileFullName, which has the .json extension.
            indexUri = string.Format(indexUriTemplate, IndexFileName);
            lastModifiedDate = GetIndexLastModifiedDate();
        }

        /// <summary>
        /// Occurs after buildings index file was get.
        /// </summary>
        // Flag - index file was updated.
        public event EventHandler<bool> GetIndexCompleted;

        /// <summary>
        /// Gets the name of the current index file.
        /// </summary>
        /// <value>
        /// Full name of the index file.
        /// </value>
        public static string FileFullName
        {
            get { return "index_bb.json"; }
        }

        /// <summary>
        /// Checks if the index file was initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            get { return buildingBoxes != null; }
        }

        /// <summary>
        /// Checks if the application is online.
        /// </summary>
        /// <value>
        /// <c>true</c> if online; otherwise, <c>false</c>.
        /// </value>
        private static bool IsOnline
        {
            get
            {
                return NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online;
            }
        }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        private DateTime LastModifiedDate
        {
            get { return lastModifiedDate;}
            set
            {
                lastModifiedDate = value;

                // Every assignment also writes the date to storage, so the cached date stays in
                // step with the in-memory one.
                SetLastModifiedDate(value);
            }
        }

        /// <summary>
        /// Checks if the index file exist.
        /// </summary>
        private bool IsIndexExist
        {
            // The presence of the index is judged by the stored date, not by the cache file. A
            // date file that exists without its index file still counts as present.
            get { return LastModifiedDate != DateTime.MinValue; }
        }

        /// <summary>
        /// Begins the get index. Load the index file or check it to be updated.
        /// </summary>
        public void BeginGetIndex()
        {
            // With a local index and no network, the cache is used and the completed event is
            // raised with false, meaning no new file.
            if (IsIndexExist)
            {
                // if index file already local exists
                if (IsOnline)
                {
                    // if app is online - check the index for updating
                    BeginCheckForUpdate();
                }
                else
                {
                    // otherwise - check it to be initialized
                    InitializeBuildingBoxesFromCache();

                    OnGetIndexCompleted(false);
                }
            }
            else
            {
                // otherwise - start the delay before loading
                indexFileTimer = new Timer(BeginDelayLoading, null, 3000, -1);
            }
        }

        /// <summary>
        /// Search for box that contains in binary sort of buildings list, that contains the passed coordinates.
        /// </summary>
        /// <param name="max">The maximum coordinate.</param>
        /// <param name="min">The minimum coordinate.</param>
        public List<BuildingBox> BuildingsBinarySearch(GeoCoordinate max, GeoCoordinate min)
        {
            if (buildingBoxes == null)
            {
                return null;
            }

            // The search box puts max latitude with min longitude first and min latitude with max
            // longitude second, so it has the same corner layout as the stored boxes.
            var searchBox = new BuildingBox
            {
                BoundingPoints = new List<double[]>
                {
                    //min-max longitude values in second list item, because the index calculation is different from google static api
                    new [] {max.Latitude, min.Longitude},
                    new [] {min.Latitude, max.Longitude}
                }
            };

            // BinarySearch returns any one box whose latitude compares equal, not the first, so
            // the matches are found by walking outward in both directions from it.
            var index = buildingBoxes.BinarySearch(searchBox,
                new BuildingBoxLatitudeComparer());
            var searchResult = new List<BuildingBox>();

            if (index >= 0)
            {
                // The backward walk starts at the found index itself, so that box is checked once
                // here and the forward walk starts one past it.
                CheckPreviosBoxes(searchBox, index, searchResult);
                // Stops the forward walk from starting beyond the last element when the match is
                // at the end of the list.
                if (index < buildingBoxes.Count - 1)
                {
                    CheckNextBoxes(searchBox, index + 1, searchResult);
                }
            }

            // Null, not an empty list, means nothing matched; it is also null when the index has
            // not been loaded yet.
            return searchResult.Count > 0 ? searchResult : null;
        }

        private void BeginCheckForUpdate()
        {
            var request = (HttpWebRequest)WebRequest.Create(indexUri);
            ServiceHelper.BeginGetHeadersResponce(request, CheckForUpdateCallback, request);
        }
        private void CheckForUpdateCallback(IAsyncResult ar)
        {
            var request = (HttpWebRequest)ar.AsyncState;
            try
            {
                using (var response = (HttpWebResponse)request.EndGetResponse(ar))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // get Last-Modified header
                        var lmdString = response.Headers["Last-Modified"];

                        DateTime lmd;

                        // check for parsing 
                        if (DateTime.TryParse(lmdString, out lmd))
                        {
                            // if the index on server is newer than the local one
                            if (LastModifiedDate < lmd)
                            {
                                // load the index
                                BeginLoading();
                                // Returns before the cache fallback below, because LoadingCallback
                                // raises the completed event itself.
                                return;
                            }
                        }
                    }
                }

                // if index is exist
                if (LastModifiedDate != DateTime.MinValue)
                {
                    // try to initialize from cache
                    if (InitializeBuildingBoxesFromCache())
                    {
                        OnGetIndexCompleted(false);
                    }
                    else
                    {
                        // load the index
                        BeginLoading();
                    }
                }
            }
            catch (Exception)
            {
                // the update check failed - use the cached index
                InitializeBuildingBoxesFromCache();
                OnGetIndexCompleted(false);
            }
        }

        private void BeginLoading()
        {
            var request = (HttpWebRequest)WebRequest.Create(indexUri);
            ServiceHelper.BeginGetZippedResponce(request, LoadingCallback, request);
        }

        private void LoadingCallback(IAsyncResult ar)
        {
            var request = (HttpWebRequest)ar.AsyncState;
            try
            {
                using (var response = (HttpWebResponse)request.EndGetResponse(ar))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // get lmd header
                        var lmdString = response.Headers["Last-Modified"];

                        DateTime lmd;

                        // check for parsing
                        if (DateTime.TryParse(lmdString, out lmd))
                        {
                            // save data to file
                            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
                            using (var stream = file.OpenFile(FileFullName, FileMode.Create))
                            using (var networkStream = ServiceHelper.GetZippedResponseStream(response))
                            {
                                // copy zipped data from netwrokStream to local file
                                networkStream.CopyTo(stream);
                                // The stream is read twice: once to copy it to the cache file,
                                // then again from the start to parse it. Without rewinding, the
                                // parse would see an empty stream.
                                networkStream.Position = 0;

                                // initialize index from zipped stream
                                InitializeBuildingBoxes(networkStream);

                                // set the new lastModifiedDate
                                LastModifiedDate = lmd;
                            }
                        }
                    }
                }

                // if index is exist
                if (LastModifiedDate != DateTime.MinValue)
                {
                    // the index file is updated
                    OnGetIndexCompleted(true);
                }
                else
                {
                    // the index was not loaded and initialized
                    // if we have no reaches call limit
                    if (indexCallsCount < IndexCallsMaxCount)
                    {
                        // recall the callback method
                        indexCallsCount++;
                        // A one-shot timer, because a period of -1 means it never repeats.
                        // BeginDelayLoading disposes it when it fires.
                        indexFileTimer = new Timer(BeginDelayLoading, null, 10000, -1);
                    }
                }

            }
            catch (Exception)
            {
                // use the cached index if it is readable, otherwise try loading again
                if (LastModifiedDate != DateTime.MinValue && InitializeBuildingBoxesFromCache())
                {
                    OnGetIndexCompleted(false);
                }
                else if (indexCallsCount < IndexCallsMaxCount)
                {
                    indexCallsCount++;
                    indexFileTimer = new Timer(BeginDelayLoading, null, 10000, -1);
                }
            }
        }

        /// <summary>
        /// Begins the delay loading of index file.
        /// </summary>
        /// <param name="state">The state.</param>
        private void BeginDelayLoading(object state)
        {
            // dispose the timer
            indexFileTimer.Dispose();

            // if the app is online - load the file
            if (IsOnline)
            {
                BeginLoading();
            }
        }

        /// <summary>
        /// Called when getting the index file was completed.
        /// </summary>
        /// <param name="newIndexFile">if set to <c>true</c> [new index file].</param>
        private void OnGetIndexCompleted(bool newIndexFile = false)
        {
            if (GetIndexCompleted != null)
            {
                // The sender passed to handlers is the cache file name, not this object.
                GetIndexCompleted(FileFullName, newIndexFile);
            }
        }

        /// <summary>
        /// Initializes the buildingBoxes from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        private void InitializeBuildingBoxes(Stream stream)
        {
            // A failed parse gives an empty list rather than null, so IsInitialized becomes true
            // even when no boxes were read.
            buildingBoxes = ServiceHelper.SafelyDeserializeJson<List<BuildingBox>>(stream) ?? new List<BuildingBox>();

            // Invalid boxes are removed before sorting, so neither the sort nor the search has to
            // deal with them.
            CheckBuildingBoxes();

            SortBuildingsBoxes();
        }

        /// <summary>
        /// Initializes the buildingBoxes from cached local file.
        /// </summary>
        private bool InitializeBuildingBoxesFromCache()
        {
            // load index from cached local file
            var res = ServiceHelper.LoadFromJsonFile<List<BuildingBox>>(FileFullName);
            // The list is non-null even when the cache could not be read. The return value, not
            // IsInitialized, tells the caller whether the cache was usable.
            buildingBoxes = res ?? new List<BuildingBox>();

            CheckBuildingBoxes();

            SortBuildingsBoxes();

            // A false result makes CheckForUpdateCallback download the file again.
            return res != null;
        }

        /// <summary>
        /// Checks the buildings boxes.
        /// </summary>
        private void CheckBuildingBoxes()
        {
            List<BuildingBox> incorrectBoxes = null;
            foreach (var buildingBox in buildingBoxes)
            {
                if (!buildingBox.IsValid)
                {
                    if (incorrectBoxes == null)
                    {
                        incorrectBoxes = new List<BuildingBox>();
                    }

                    incorrectBoxes.Add(buildingBox);
                }
            }

            if (incorrectBoxes != null)
            {
                // Except also collapses equal boxes into one, so duplicate entries in the index
                // are dropped along with the invalid ones.
                buildingBoxes = buildingBoxes.Except(incorrectBoxes).ToList();
            }
        }

        /// <summary>
        /// Sorts the buildings boxes.
        /// </summary>
        private void SortBuildingsBoxes()
        {
            if (buildingBoxes != null)
            {
                // Sorting with BuildingBox.Compare must produce the same order that
                // BuildingBoxLatitudeComparer expects, or the binary search can miss matches.
                buildingBoxes.Sort(BuildingBox.Compare);
            }
        }

        /// <summary>
        /// Checks next boxes.
        /// </summary>
        /// <param name="searchBox">The search box.</param>
        /// <param name="index">The starting index.</param>
        /// <param name="searchResult">The search result.</param>
        private void CheckNextBoxes(BuildingBox searchBox, int index, List<BuildingBox> searchResult)
        {
            bool isRunning = true;
            int currentIndex = index;

            while (isRunning)
            {
                var nextBox = buildingBoxes[currentIndex];

                // Scanning stops at the first box whose latitude does not compare equal. Because
                // the list is sorted, no later box can match.
                if (BuildingBox.CompareLatitudes(searchBox, nextBox) == 0)
                {
                    // A box that matches on latitude is still added only if its longitudes also
                    // compare true.
                    if (searchBox.CompareLongitudes(nextBox))
                    {
                        searchResult.Add(nextBox);
                    }

                    if (currentIndex < buildingBoxes.Count - 1)
                    {
                        currentIndex++;
                    }
                    else
                    {
                        isRunning = false;
                    }
                }
                else
                {
                    // if not in same latitude
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Checks previos boxes.
        /// </summary>
        /// <param name="searchBox">The search box.</param>
        /// <param name="index">The starting index.</param>
        /// <param name="searchResult">The search result.</param>
        private void CheckPreviosBoxes(BuildingBox searchBox, int index, List<BuildingBox> searchResult)
        {
            bool isRunning = true;
            int currentIndex = index;

            while (isRunning)
            {
                var prevBox = buildingBoxes[currentIndex];

                // Same walk as CheckNextBoxes, moving toward index 0.
                if (BuildingBox.CompareLatitudes(searchBox, prevBox) == 0)
                {
                    if (searchBox.CompareLongitudes(prevBox))
                    {
                        searchResult.Add(prevBox);
                    }

                    if (currentIndex > 0)
                    {
                        currentIndex--;
                    }
                    else
                    {
                        isRunning = false;
                    }
                }
                else
                {
                    // if not in same latitude
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Gets the index last modified date.
        /// </summary>
        /// <returns></returns>
        private DateTime GetIndexLastModifiedDate()
        {
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(IndexLastModDateFileName))
                    {
                        using (var file = store.OpenFile(IndexLastModDateFileName, FileMode.Open))
                        {
                            return ServiceHelper.DeserializeJson<DateTime>(file);
                        }
                    }

                    // Creates the folder that holds the date file so it can be written later; the
                    // index file itself sits at the store root.
                    if (!store.DirectoryExists("VenueBld"))
                    {
                        store.CreateDirectory("VenueBld");
                    }
                }
            }
            catch (Exception)
            { }

            // MinValue is returned for a missing date file and for any read or parse error alike,
            // and both mean no index.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Sets the last modified date.
        /// </summary>
        /// <param name="newLastModifiedDate">New last modified date.</param>
        private void SetLastModifiedDate(DateTime newLastModifiedDate)
        {
            try
            {
                var stream = ServiceHelper.SerializeJson(newLastModifiedDate);
                ServiceHelper.SaveToJsonFile(stream, IndexLastModDateFileName);
            }
            catch (Exception)
            { }
        }
    }
}
