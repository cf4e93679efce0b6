/*
 * Feature flags read once from an XML resource bundled with the app. The static constructor parses
 * each feature element's name and enabled attributes into a dictionary. Lookups and SetEnabled
 * then work only in memory, so changes are never written back to the file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Drive.Utils
{
    public static class FeatureSwitcher
    {
        public enum Feature
        {
            OfflineMode,
            SpeedLimitWarner,
            TTS,
            FullRouteSettings,
            WriteLogOnCrash,
            PossibilityToUpgrade,
            Landmarks,
            Credits,
            RouteSettingsInSettings,
            SpeedlimitAdvancedDashoboard,
            PoiCategories,
            MemoryLogging,
            RegionalLicense,
            BatteryIcon,
            DisableShowRouteButton,
            AllowPartiallyNavigation,
            InAppPurchasing,
            MyCarLocation,
        }
        private static readonly string FEATURES_FILE = "/Drive;component/Assets/Extras/Features.xml";
        private static Dictionary<string, bool> features = null;

        static FeatureSwitcher()
        {
            PopulateFeatures();
        }

        public static bool IsEnabled(string featureName)
        {
            // Names absent from the file count as disabled. Lookup is case-sensitive, so elements
            // must use exact enum names such as "TTS".
            return features.ContainsKey(featureName) && features[featureName];
        }

        public static bool IsEnabled(Feature feature)
        {
            // RegionalLicense and PossibilityToUpgrade always report false through this overload,
            // whatever the file or SetEnabled holds.
            return feature != Feature.RegionalLicense
                && feature != Feature.PossibilityToUpgrade
                && IsEnabled(feature.ToString());
        }

        public static void SetEnabled(Feature feature, bool isEnabled)
        {
            // Indexer assignment adds a name the file lacked instead of failing.
            features[feature.ToString()] = isEnabled;
        }

        private static void PopulateFeatures()
        {
            features = new Dictionary<string, bool>();

            var document = XDocument.Load(System.Windows.Application.GetResourceStream(new Uri(FEATURES_FILE, UriKind.Relative)).Stream);
            var result = document.Descendants("feature");
            foreach (var element in result)
            {
                var name = (string)element.Attribute("name");
                var enabled = (bool)element.Attribute("enabled");
                // A repeated or missing name, or a missing enabled attribute, makes Add or the
                // cast throw, which fails the static constructor.
                features.Add(name, enabled);
            }
        }
    }
}
