/*
 * Loads venue icons through one shared instance, looking first in an in-memory dictionary, then in
 * isolated storage, and finally starting a download. A download does not hand the image to its
 * caller: GetIcon returns null. When the data arrives, the image is cached on the UI thread and
 * GetOnlineIconCompleted fires with the requested uri, so listeners can call GetIcon again. Only
 * successful loads enter the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using CydeNo.OneWorld.ImageService;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.OneWorld.TileService;
using CydeNo.OneWorld.Venue.Models;
using Ionic.Zlib;
using Windows.Storage.Streams;

namespace CydeNo.OneWorld.Venue.Helpers
{
    internal class IconsHelper
    {
        public const string FallbackIconUri = "/CydeNo.OneWorld;component/Images/fallback.icon.wp8_maps.filter.png";
        public const string FallbackIconKey = "fallback";
        
        public const string IconsPath = "Places\\icons\\wp8_maps\\venuemaps\\";
        public const string OnlineIconPath = "http://download.cdn.example/p/d/places2/icons/venuemaps/";
        public const string TransparentIconKey = "images/NokiaIcons/default-transparent.png";

        private static IconsHelper current;

        private readonly Dictionary<string, BitmapImage> iconsMapper;

        private IconsHelper()
        {
            // do memory cache for icons
            this.iconsMapper = new Dictionary<string, BitmapImage>();
            // Preloads the bundled fallback image, so GetIcon("fallback") is answered from the
            // cache.
            this.iconsMapper.Add(FallbackIconKey, new BitmapImage(new Uri(FallbackIconUri, UriKind.Relative)));
        }

        public event EventHandler<string> GetOnlineIconCompleted;

        public static IconsHelper Current
        {
            get
            {
                return current ?? (current = new IconsHelper());
            }
        }

        public BitmapImage GetIcon(string uri)
        {
            // Keys are the full uri as passed, while storage and download use only its last '/'
            // segment. So "a/cafe.png" and "b/cafe.png" are cached separately but load the same
            // file.
            if (this.iconsMapper.ContainsKey(uri))
            {
                return this.iconsMapper[uri];
            }
            else
            {
                var img = this.GetOfflineIcon(uri);

                if (img == null)
                {
                    // Nothing records a pending request, so each call for the uri before its
                    // download finishes starts another download.
                    this.BeginGetOnlineIcon(uri);
                }
                else
                {
                    this.iconsMapper.Add(uri, img);
                }

                return img;
            }
        }

        private void BeginGetOnlineIcon(string uri)
        {
            // Built from OnlineIconPath plus the file name; for example, "images/cafe.png"
            // requests OnlineIconPath + "cafe.png".
            var sourceUri = new Uri(OnlineIconPath + uri.Split('/').Last(), UriKind.Absolute);

            // Create a source file
            var file = new InternetFile(sourceUri, new Uri(FallbackIconUri, UriKind.Relative))
            {
                Timeout = 10000
            };

            // Create the required provider
            var provider = new FileImageDataProvider(file);

            var task = ImageProvider.Instance.RequestImageData(uri, provider, new NoTransform());
            task.ContinueWith(async t =>
            {
                var imageData = await t;
                // A result with no data leaves the cache untouched and raises no event.
                if (imageData.Data != null)
                {
                    // The BitmapImage is created and the cache updated through the dispatcher,
                    // because the image must be built on the UI thread.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        using (var stream = new MemoryStream(imageData.Data))
                        {
                            var img = new BitmapImage();
                            img.SetSource(stream);

                            // An entry may already exist, from a second download of the same uri
                            // or from an offline file found in the meantime. Dictionary.Add would
                            // throw in that case, so the entry is replaced instead.
                            if (this.iconsMapper.ContainsKey(uri))
                            {
                                this.iconsMapper[uri] = img;
                            }
                            else
                            {
                                this.iconsMapper.Add(uri, img);
                            }

                            if (this.GetOnlineIconCompleted != null)
                            {
                                this.GetOnlineIconCompleted(this, uri);
                            }
                        }
                    });
                }
            });
        }

        private BitmapImage GetOfflineIcon(string iconUrl)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Files are named by the uri's last segment under IconsPath.
                var filename = IconsPath + iconUrl.Split('/').Last();
                if (store.FileExists(filename))
                {
                    // A file that cannot be opened or decoded is treated as absent, so GetIcon
                    // falls through to a download.
                    try
                    {
                        using (var isoStream = store.OpenFile(filename, FileMode.Open))
                        {
                            var tmpimage = new BitmapImage();
                            tmpimage.SetSource(isoStream);
                            return tmpimage;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return null;
            }
        }
    }
}
