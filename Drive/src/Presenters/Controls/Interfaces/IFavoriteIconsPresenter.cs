/*
 * Favourite icons contract: show, hide, report visibility, mark a route destination and terminate.
 * FavoriteSelected sends the chosen Destination wrapped in EventArgs.
 */
using System;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface IFavoriteIconsPresenter
    {
        bool IconsVisible { get; }

        void ShowFavoriteIcons();
        void HideFavoriteIcons();

        event EventHandler<EventArgs<Destination>> FavoriteSelected;

        void SetRouteDestinationIcon(Destination destination);

        void Terminate();
    }
}
