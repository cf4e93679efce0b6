/*
 * Keeps recently navigated destinations in one XML file in isolated storage, read and rewritten
 * whole on each call. Each public method holds a named mutex for its entire read-modify-write, so
 * callers using the same mutex name are serialized. Entries carry a timestamp in DateTime.Now
 * ticks; GetRecents sorts by it newest first. Add refreshes the timestamp of a matching entry, or
 * appends a new one and trims to the newest MAX_ENTRIES. Unreadable files are dealt with by
 * deleting the file or reporting empty, and IsEmpty and Add show a disk-full dialog.
 */
#region Using directives

using Drive.Entities;
using Drive.Services.Interfaces;
using System;
using System.Device.Location;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Drive.Utils;

#endregion

namespace Drive.Services
{
    public class RecentDestinationsDB : IRecentDestinationsDB
    {
        private const string RECENT_DESTINATIONS_FILENAME = "RecentDestinations.xml";
        private const int MAX_ENTRIES = 100;

        /// <summary>
        /// Static, so every instance shares one handle to the 'RecentsMutex' name.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "RecentsMutex");

        public IEnumerable<Destination> GetRecents()
        {
            var recents = new List<Destination>();

            try
            {
                mutex.WaitOne();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists(RECENT_DESTINATIONS_FILENAME))
                    {
                        using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Open, FileAccess.Read, storage))
                        {
                            XElement document = XElement.Load(stream);
                            // Orders newest first; the cast of a missing timestamp attribute
                            // throws, which lands in the catch.
                            recents = document.Elements("destination")
                                .OrderByDescending(item => (long)item.Attribute("timestamp"))
                                .Select(item => CreateDestinationFromXElement(item))
                                .ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, a corrupt file included, deletes the file and returns an empty
                // list. RemoveAll takes the mutex again on this thread; Mutex is re-entrant for
                // its owner and each WaitOne has its own ReleaseMutex, so the lock ends fully
                // released.
                RemoveAll();
            }
            finally
            {
                mutex.ReleaseMutex();
            }

            return recents;
        }

        public bool IsEmpty()
        {
            bool isEmpty = true;
            bool showError = false;

            try
            {
                mutex.WaitOne();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file counts as empty.
                    isEmpty = !storage.FileExists(RECENT_DESTINATIONS_FILENAME);
                    if (!isEmpty)
                    {
                        using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Open, FileAccess.Read, storage))
                        {
                            XElement document = XElement.Load(stream);
                            // A file holding only the root written by CreateNewDocument also
                            // counts as empty.
                            isEmpty = document.Elements("destination").Count() == 0;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // Read errors report empty and request the dialog without deleting the file.
                showError = true;
                isEmpty = true;
            }
            catch (Exception)
            {
                showError = true;
                isEmpty = true;
            }
            finally
            {
                mutex.ReleaseMutex();
                // The dialog is shown after ReleaseMutex, so the lock is not held while it is
                // open.
                if (showError)
                    CommonDialogHelper.ShowDiskFullErrorDialog(null, null);
            }

            return isEmpty;
        }

        public void Add(Destination destination)
        {
            bool showError = false;

            try
            {
                mutex.WaitOne();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.FileExists(RECENT_DESTINATIONS_FILENAME))
                        CreateNewDocument(storage);

                    XElement document;
                    using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Open, FileAccess.ReadWrite, storage))
                    {
                        document = XElement.Load(stream);
                        XElement existingItem = GetExistingItem(document, destination);
                        if (existingItem != null)
                        {
                            // Re-adding a known destination only refreshes its timestamp, moving
                            // it to the top of GetRecents without changing the entry count.
                            existingItem.SetAttributeValue("timestamp", DateTime.Now.Ticks);
                        }
                        else
                        {
                            XElement newItem = CreateXElementFromDestination(destination);
                            document.Add(newItem);
                            // Trimming is needed only here, since only a new entry raises the
                            // count.
                            CleanupOldEntries(document);
                        }
                    }

                    // The read stream is closed by now; FileMode.Create truncates, and the whole
                    // document is written back.
                    using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Create, FileAccess.Write, storage))
                    {
                        document.Save(stream);
                    }
                }
            }
            catch (IOException)
            {
                // I/O failures only show the dialog; other failures also delete the whole file.
                showError = true;
            }
            catch (Exception)
            {
                showError = true;
                RemoveAll();
            }
            finally
            {
                mutex.ReleaseMutex();
                if (showError)
                    CommonDialogHelper.ShowDiskFullErrorDialog(null, null);
            }
        }

        public void Remove(Destination destination)
        {
            // Every failure is swallowed, so the caller gets no signal whether anything was
            // removed.
            try
            {
                mutex.WaitOne();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists(RECENT_DESTINATIONS_FILENAME))
                    {
                        XElement document;
                        bool removed = false;

                        using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Open, FileAccess.ReadWrite, storage))
                        {
                            document = XElement.Load(stream);
                            XElement existingItem = GetExistingItem(document, destination);
                            if (existingItem != null)
                            {
                                existingItem.Remove();
                                removed = true;
                            }
                        }

                        // The file is rewritten only when a match was found.
                        if (removed)
                        {
                            using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Create, FileAccess.Write, storage))
                            {
                                document.Save(stream);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void RemoveAll()
        {
            try
            {
                mutex.WaitOne();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Deletes the whole store; without a catch, exceptions reach the caller after
                    // the mutex is released.
                    storage.DeleteFile(RECENT_DESTINATIONS_FILENAME);
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private void CleanupOldEntries(XElement document)
        {
            IEnumerable<XElement> entries = document.Elements("destination")
                .OrderByDescending(item => (long)item.Attribute("timestamp"));

            // entries is a lazy query re-run by each Count and Last, so every Remove is seen by
            // the next check. With 101 entries, one pass removes the entry with the smallest
            // timestamp.
            while (entries.Count() > MAX_ENTRIES)
            {
                entries.Last().Remove();
            }
        }

        private XElement GetExistingItem(XElement document, Destination destination)
        {
            // Matches on title and on latitude and longitude as invariant-culture text, the same
            // formatting CreateXElementFromDestination writes, so only identical strings match. An
            // entry lacking a geocoordinate element makes this throw.
            IEnumerable<XElement> items = document.Elements("destination")
                .Where(item =>
                    (string)item.Element("title") == destination.AddressTitle &&
                    (string)item.Element("geocoordinate").Element("latitude") == destination.Position.Latitude.ToString(CultureInfo.InvariantCulture) &&
                    (string)item.Element("geocoordinate").Element("longitude") == destination.Position.Longitude.ToString(CultureInfo.InvariantCulture))
                .Take(1);

            // At most one match survives Take(1); the first in document order is returned, or
            // null.
            if (items.Count() <= 0)
                return null;

            return items.FirstOrDefault();
        }

        private XElement CreateXElementFromDestination(Destination destination)
        {
            // The title element is written from AddressTitle, which is what GetExistingItem
            // compares against.
            return new XElement("destination",
                new XAttribute("timestamp", DateTime.Now.Ticks),
                new XElement("title", destination.AddressTitle),
                new XElement("categoryId", destination.CategoryId),
                new XElement("type", destination.Type),
                new XElement("geocoordinate",
                    new XElement("latitude", destination.Position.Latitude.ToString(CultureInfo.InvariantCulture)),
                    new XElement("longitude", destination.Position.Longitude.ToString(CultureInfo.InvariantCulture))),
                new XElement("address",
                    new XElement("country", destination.Address.Country),
                    new XElement("countryCode", destination.Address.CountryCode),
                    new XElement("stateCode", destination.Address.StateCode),
                    new XElement("district", destination.Address.District),
                    new XElement("city", destination.Address.City),
                    new XElement("township", destination.Address.Township),
                    new XElement("postCode", destination.Address.PostCode),
                    new XElement("streetName", destination.Address.StreetName),
                    new XElement("houseNumber", destination.Address.HouseNumber),
                    new XElement("county", destination.Address.County)));
        }

        private Destination CreateDestinationFromXElement(XElement destinationXml)
        {
            XElement geocoordinate = destinationXml.Element("geocoordinate");
            XElement address = destinationXml.Element("address");

            var position = new GeoCoordinate
            {
                Latitude = double.Parse(geocoordinate.Element("latitude").Value, CultureInfo.InvariantCulture),
                Longitude = double.Parse(geocoordinate.Element("longitude").Value, CultureInfo.InvariantCulture)
            };

            string stateCode = null;
            // stateCode and county may be absent or self-closing, and then come back null. A null
            // value is saved as an empty element, so null round-trips to null here, while other
            // null address parts read back as empty strings.
            if (address.Elements().Any(xElement => xElement.Name.ToString() == "stateCode") && !address.Element("stateCode").IsEmpty)
            {
                stateCode = address.Element("stateCode").Value;
            }

            string county = null;
            if (address.Elements().Any(xElement => xElement.Name.ToString() == "county") && !address.Element("county").IsEmpty)
            {
                county = address.Element("county").Value;
            }

            // Every other element must be present or .Value throws, and categoryId must parse as
            // an int; a failure makes GetRecents delete the file.
            return new Destination
            {
                Title = destinationXml.Element("title").Value,
                CategoryId = int.Parse(destinationXml.Element("categoryId").Value),
                Type = destinationXml.Element("type").Value,
                Position = position,
                Address = new Address
                {
                    Country = address.Element("country").Value,
                    CountryCode = address.Element("countryCode").Value,
                    StateCode = stateCode,
                    District = address.Element("district").Value,
                    City = address.Element("city").Value,
                    Township = address.Element("township").Value,
                    PostCode = address.Element("postCode").Value,
                    StreetName = address.Element("streetName").Value,
                    HouseNumber = address.Element("houseNumber").Value,
                    County = county
                }
            };
        }

        private void CreateNewDocument(IsolatedStorageFile storage)
        {
            using (var stream = new IsolatedStorageFileStream(RECENT_DESTINATIONS_FILENAME, FileMode.Create, FileAccess.Write, storage))
            {
                // Root with only a comment and no destinations, which IsEmpty reports as empty.
                var document = new XElement("recentdestinations", new XComment("Logs the recently-navigated destinations"));
                document.Save(stream);
            }
        }
    }
}
