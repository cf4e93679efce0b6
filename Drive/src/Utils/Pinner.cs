/*
 * Shared pin, unpin and lookup logic for secondary tiles, where a subclass supplies the tile
 * content and its navigation Uri. A tile counts as pinned when any active tile's URI contains that
 * Uri as a substring.
 */
using System;
using System.Linq;
using System.Windows;
using JeffWilcox.PhoneThemeManager;
using Microsoft.Phone.Shell;
using ColorThemeIndex = Drive.Common.Configuration.ColorThemeIndex;

namespace Drive.Utils
{
    public abstract class Pinner
    {


        public bool IsPinned()
        {
            return FindTile() != null;
        }

        /// <summary>
        /// Does nothing if a matching tile exists or if CreateTile returns null.
        /// </summary>
        public void Pin()
        {
            if (IsPinned())
                return;

            ShellTileData tileData = CreateTile();
            if (tileData == null)
                return;

            ShellTile.Create(new Uri(Uri, UriKind.Relative), tileData, true);
        }

        public void Unpin()
        {
            var tile = FindTile();
            if (tile != null)
                tile.Delete();
        }

        protected abstract ShellTileData CreateTile();

        protected abstract string Uri { get; }

        private ShellTile FindTile()
        {
            if (Uri != null)
                return ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains(Uri));
            else
                return null;
        }
    }
}
