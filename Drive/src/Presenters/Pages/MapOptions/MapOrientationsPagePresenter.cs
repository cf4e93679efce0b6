/*
 * Lets the user pick one of three map orientations, stored as two flags: Perspective3D in map
 * settings and NorthUpTracking in guidance settings. On every navigation to the page, the current
 * flags are turned into a selection. A click turns the chosen orientation back into both flags and
 * saves them.
 */
using System;
using Drive.Framework;
using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages.MapOptions
{
    public class MapOrientationsPagePresenter : ApplicationPagePresenter
    {
        private IMapOrientationsPage mapOrientationsPage;
        private IMapSettingsService mapSettings;
        private IGuidanceSettingsService guidanceSettings;

        public override void Setup(IPage page)
        {
            mapOrientationsPage = (IMapOrientationsPage) page;
            mapSettings = ApplicationContext.Services.MapSettings;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            mapOrientationsPage.ItemClick += OnItemClicked;
            page.NavigatedTo += OnNavigatedTo;
        }

        private void LoadItemStates()
        {
            MapOrientation selection;
            // North-up wins over the 3D flag, matching the map options list, so flags set
            // true/true show as NorthUp2D.
            if (guidanceSettings.NorthUpTracking)
            {
                selection = MapOrientation.NorthUp2D;    
            }
            else if (mapSettings.Perspective3D)
            {
                selection = MapOrientation.TrackUp3D;
            }
            else
            {
                selection = MapOrientation.TrackUp2D;
            }
            mapOrientationsPage.SetMapOrientation(selection);
        }

        /// <summary>
        /// Each choice sets both flags, e.g. TrackUp3D gives 3D on and north-up off. NorthUp2D and
        /// any unlisted value give north-up on and 3D off.
        /// </summary>
        private void OnItemClicked(object sender, EventArgs<MapOrientation> e)
        {
            bool perspective3D;
            bool northUpTracking;
            switch (e.Value)
            {
                case MapOrientation.TrackUp3D:
                    perspective3D = true;
                    northUpTracking = false;
                    break;
                case MapOrientation.TrackUp2D:
                    perspective3D = false;
                    northUpTracking = false;
                    break;
                case MapOrientation.NorthUp2D:
                default:
                    perspective3D = false;
                    northUpTracking = true;
                    break;
            }
            mapSettings.Perspective3D = perspective3D;
            guidanceSettings.NorthUpTracking = northUpTracking;
            // The settings are read back after being written. If either one differs from the
            // requested value, the selection is redrawn from what was stored. If both match,
            // navigation pops back to the first page.
            var changed = mapSettings.Perspective3D != perspective3D || guidanceSettings.NorthUpTracking != northUpTracking;
            if (changed)
            {
                LoadItemStates();
            }
            else
            {
                NavigationHelper.PopToFirstPage();
            }
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            LoadItemStates();
        }
    }
}
