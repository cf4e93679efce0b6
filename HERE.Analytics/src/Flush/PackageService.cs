/*
 * Wraps a batch of events in a Package that carries the write key, and stamps each event's context
 * with platform details such as app, device, screen, network, OS, locale and wifi. The details
 * come from the platform information service, which is resolved once at construction.
 */
using System;
using System.Collections.Generic;
using HERE.Analytics.Util;
using HERE.Analytics.Model;

namespace HERE.Analytics.Flush
{
    internal class PackageService
    {
        private readonly IPlatformInformationService _platformService;
        private readonly string _writeKey;

        internal PackageService(string writeKey)
        {
            _writeKey = writeKey;
            // Needs a prior Injection registration for this type; otherwise the dictionary lookup
            // in Resolve throws.
            _platformService = Injection.Resolve<IPlatformInformationService>();
        }

        /**
         * Create a package for the given list of SegmentActions.
         **/
        public Package Create(List<BaseAnalyticsEvent> actions)
        {
            var package = new Package(_writeKey, actions);
            
            foreach (var action in actions)
            {
                // A fresh context is built per event, so the platform values are read again for
                // each one. The events are changed in place, and the package holds the same list.
                AddPackageContextToEventContext(action.EventContext, CreateContext());
            }
            
            return package;
        }

        // Create a Package Context
        private PackageContext CreateContext()
        {
            return new PackageContext
            {
                ApplicationInfo = _platformService.ApplicationInfo,
                Device = _platformService.DeviceInfo,
                Screen = _platformService.DisplayInfo,
                Network = _platformService.NetworkInfo,
                Library = new Library { Name = "HAC for W8/WP", Version = "1.0" },
                OperatingSystem = _platformService.OperatingSystemInfo,
                Locale = _platformService.LanguageCode,
                Wifi = _platformService.Wifi
            };
        }

        private void AddPackageContextToEventContext(EventContext eventContext, PackageContext packageContext)
        {
            // The indexer overwrites, so any value the event already had under these keys is
            // replaced.
            eventContext["app"] = packageContext.ApplicationInfo;
            eventContext["device"] = packageContext.Device;
            eventContext["screen"] = packageContext.Screen;
            eventContext["network"] = packageContext.Network;
            eventContext["library"] = packageContext.Library;
            eventContext["os"] = packageContext.OperatingSystem;
            eventContext["locale"] = packageContext.Locale;
            eventContext["wifi"] = packageContext.Wifi;
        }
    }
}
