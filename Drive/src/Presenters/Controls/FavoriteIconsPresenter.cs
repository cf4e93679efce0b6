/*
 * Keeps one map icon per favorite destination on a map presenter and raises FavoriteSelected when
 * a tap hits one of those icons. Icons are built from the favorites service's collection while the
 * show-favorites map setting is on, and are rebuilt or cleared when that setting changes. Add,
 * remove and reset notifications from the collection update the icons one at a time. The favorites
 * dictionary links icon and destination in both directions. IconsVisible hides all icons, and
 * routeDestination hides only the icon of the current route target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls
{
    public class FavoriteIconsPresenter : IFavoriteIconsPresenter
    {
        private readonly IFavoritesService favoritesService;
        private readonly IMapSettingsService mapSettings;
        private readonly IRichMapPresenter mapPresenter;
        /// <summary>
        /// Icon-to-destination map. Lookups by destination scan it in order, and the first match
        /// wins.
        /// </summary>
        private Dictionary<IMapIcon, Destination> favorites;
        private Destination routeDestination;

        public event EventHandler<EventArgs<Destination>> FavoriteSelected;

        public bool IconsVisible { get; private set; }

        public FavoriteIconsPresenter(IRichMapPresenter mapPresenter)
        {
            this.mapPresenter = mapPresenter;
            IconsVisible = true;

            favoritesService = ApplicationContext.Services.FavoritesService;
            favorites = new Dictionary<IMapIcon, Destination>();
            mapSettings = ApplicationContext.Services.MapSettings;

            mapPresenter.Tap += OnFavoriteSelected;
            mapSettings.MapSettingsChanged += OnMapSettingsChanged;

            // Change notifications are wired only when the favorites collection supports them.
            // Otherwise icons follow the favorites only at construction or when the map setting
            // changes.
            var collection = favoritesService.Favorites as System.Collections.Specialized.INotifyCollectionChanged;

            if (collection != null)
                collection.CollectionChanged += OnFavoritesCollectionChanged;

            if (mapSettings.ShowFavoritesOnMap)
                CreateFavoriteIcons();
        }

        public void Terminate()
        {
            mapPresenter.Tap -= OnFavoriteSelected;
            mapSettings.MapSettingsChanged -= OnMapSettingsChanged;

            var collection = favoritesService.Favorites as System.Collections.Specialized.INotifyCollectionChanged;
            if (collection != null)
                collection.CollectionChanged -= OnFavoritesCollectionChanged;
        }

        /// <summary>
        /// Updates the icons that already exist and records the state in IconsVisible, so icons
        /// created later start in the same state.
        /// </summary>
        public void ShowFavoriteIcons()
        {
            foreach (var icon in favorites.Keys)
            {
                icon.Visible = true;
            }

            IconsVisible = true;
        }

        public void HideFavoriteIcons()
        {
            foreach (var icon in favorites.Keys)
            {
                icon.Visible = false;
            }

            IconsVisible = false;
        }

        private void CreateFavoriteIcons()
        {
            ClearFavoriteIcons();

            foreach (var favorite in favoritesService.Favorites)
                CreateFavoriteIcon(favorite);
        }

        private void ClearFavoriteIcons()
        {
            foreach (var item in favorites)
                mapPresenter.RemoveIcon(item.Key);

            favorites.Clear();
            // Forgetting the route destination here means icons rebuilt afterwards all start
            // visible until SetRouteDestinationIcon is called again.
            routeDestination = null;
        }

        /// <summary>
        /// Re-shows the previously hidden icon before hiding the new one. Passing null only
        /// re-shows the old icon. A destination without an icon is still remembered, so its icon is
        /// created hidden later.
        /// </summary>
        public void SetRouteDestinationIcon(Destination destination)
        {
            if (routeDestination != null)
            {
                var oldIcon = GetIcon(routeDestination);

                if (oldIcon != null)
                    oldIcon.Visible = true;
            }

            routeDestination = destination;

            var newIcon = GetIcon(routeDestination);
            if (newIcon != null)
                newIcon.Visible = false;
        }

        private void RemoveFavorite(Destination destination)
        {
            var icon = GetIcon(destination);

            if (icon != null)
            {
                mapPresenter.RemoveIcon(icon);
                favorites.Remove(icon);
            }

            if (routeDestination != null && routeDestination.Equals(destination))
                routeDestination = null;
        }

        private void CreateFavoriteIcon(Destination favoriteDestination)
        {
            FwUtils.RunInUiThread(() =>
                {
                    var pixels = CategoryImageHelper.GetMapIconPixels(favoriteDestination.CategoryId, true, false);
                    var icon = MapIcon.CreateMapIcon(pixels);

                    favorites[icon] = favoriteDestination;

                    icon.AnchorPoint = CategoryImageHelper.GetAnchorPoint();
                    // Example: if this favorite is the route destination, the icon starts hidden
                    // even when IconsVisible is true. Otherwise the icon is shown only if
                    // IconsVisible is true.
                    icon.Visible = routeDestination == null || !routeDestination.Equals(favoriteDestination);
                    icon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_FavoritePoiIcon");
                    icon.Location = GeoHelper.ToNMAACoordinates(favoriteDestination.Position);
                    icon.Visible = icon.Visible && IconsVisible;

                    mapPresenter.AddIcon(icon);
                });
        }

        private void OnFavoriteSelected(object sender, EventArgs<IEnumerable<IMapObject>> e)
        {
            // A tap can hit several map objects, and only the first icon among them is used. An
            // icon missing from the dictionary gives a null destination, so no event is raised.
            var icons = e.Value.OfType<IMapIcon>().ToArray();

            if (icons.Any())
            {
                var destination = GetDestination(icons.First());

                if (FavoriteSelected != null && destination != null)
                    FavoriteSelected(this, new EventArgs<Destination>(destination));
            }
        }

        private void OnFavoritesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reset clears all icons without rebuilding them from the collection. Other actions
            // add icons for new items, but only while favorites are shown, and remove icons for
            // old items, so a replace does both.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (mapSettings.ShowFavoritesOnMap && e.NewItems != null)
                    foreach (Destination destination in e.NewItems.Cast<Destination>())
                        CreateFavoriteIcon(destination);

                if (e.OldItems != null)
                    foreach (Destination destination in e.OldItems.Cast<Destination>())
                        RemoveFavorite(destination);
            }
            else
            {
                ClearFavoriteIcons();
            }
        }

        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            if (mapSettings.ShowFavoritesOnMap)
                CreateFavoriteIcons();
            else
                ClearFavoriteIcons();
        }

        private Destination GetDestination(IMapIcon icon)
        {
            // Matches by icon Id rather than by reference. Returns null when nothing matches,
            // because the default pair has a null Value.
            return favorites.FirstOrDefault(x => x.Key.Id == icon.Id).Value;
        }

        private IMapIcon GetIcon(Destination destination)
        {
            return favorites.FirstOrDefault(x => x.Value.Equals(destination)).Key;
        }

    }
}
