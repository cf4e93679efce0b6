/*
 * Supplies two version labels for display, both only in the China variant. The map label is
 * computed on every read from an ISBN string supplied by the caller. The satellite label is
 * fetched once over the network when the model is built. The fetch runs through a latest-wins
 * executor whose pending task Dispose cancels, and a successful result is stored through the
 * property setter, which notifies bindings.
 */
using System;
using HERE.Common;
using CydeNo.OneWorld;
using I18n = CydeNo.OneWorld.I18n;

namespace WPCommon
{
    public class ChinaMapVersionModel : ViewModel, IDisposable
    {
        private const string LabelAndValueFormat = "{0} {1}"; // {0}:Local type {1}:Version

        private static readonly char[] EndOfGSNumberInIsbn = { '号' };

        private readonly Func<string> retrieveIsbn;
        private readonly LatestWinsTaskExecutor executor = new LatestWinsTaskExecutor();

        /// <summary>
        /// Stays empty until a fetch succeeds, so a failed fetch simply shows no satellite label.
        /// </summary>
        private string chinaSatelliteMapVersionInfo = "";

        public ChinaMapVersionModel(Func<string> retrieveIsbn)
        {
            this.retrieveIsbn = retrieveIsbn;
            if (ChinaConfiguration.IsChinaVariant)
            {
                RetrieveChinaSatelliteMapVersion();
            }
        }

        public void Dispose()
        {
            executor.CancelOwnedTask();
        }

        public bool ChinaMapVersionInfoVisible
        {
            get { return ChinaConfiguration.IsChinaVariant; }
        }

        public string ChinaMapVersionInfo
        {
            get
            {
                if (!ChinaConfiguration.IsChinaVariant)
                {
                    return "";
                }

                string isbn = retrieveIsbn();
                if (string.IsNullOrEmpty(isbn)) { return ""; }

                // Keeps the trimmed text before the first '号'; for example "AB 12号 CD" gives "AB
                // 12". Without that character, the whole trimmed string is used.
                string gs = GetGSNumberFromIsbn(isbn);

                return String.Format(LabelAndValueFormat, I18n.SdkResources.MAPSSDK_OPTIONS_TYPE_MAP, gs);
            }
        }

        public string ChinaSatelliteMapVersionInfo
        {
            get
            {
                return chinaSatelliteMapVersionInfo;
            }
            set
            {
                // Skipping equal values avoids needless change notifications to bindings.
                if (chinaSatelliteMapVersionInfo == value) return;

                chinaSatelliteMapVersionInfo = value;
                RaisePropertyChanged("ChinaSatelliteMapVersionInfo");
            }
        }

        private async void RetrieveChinaSatelliteMapVersion()
        {
            var satelliteMapVersion = await executor.ExecuteAsync(ChinaMapVersion.GetSatelliteMapVersionAsync, null);
            // The fetch returns null on errors and on responses other than OK, which leaves the
            // label empty.
            if (satelliteMapVersion == null) { return; }

            ChinaSatelliteMapVersionInfo = String.Format(LabelAndValueFormat, I18n.SdkResources.MAPSSDK_OPTIONS_TYPE_SATELLITE, satelliteMapVersion);
        }

        private string GetGSNumberFromIsbn(string isbn)
        {
            var array = isbn.Split(EndOfGSNumberInIsbn);
            return array[0].Trim();
        }
    }
}
