/*
 * Lays out the visible menu tiles in a grid under a header row, with two columns and three rows
 * per page in portrait or four columns and two rows in landscape. UpdateMenuGridLayout reassigns
 * rows, columns, sizes and borders, both on construction and when the Orientation setter flips the
 * landscape flag. SetPageNumber, GetOffsetForPage and MaxPageNumber share one page arithmetic, in
 * which emptyRows shifts the tiles later by whole rows, so the first page holds fewer tiles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Backend;

namespace Drive.Controls
{
    public class MenuTileGrid : Grid, IMenuTileGrid
    {
        private const int ROWS_PER_PAGE_LANDSCAPE = 2,
                          ROWS_PER_PAGE_PORTRAIT  = 3,
                          ITEMS_PER_ROW_LANDSCAPE = 4,
                          ITEMS_PER_ROW_PORTRAIT = 2,
                          ITEM_HEIGHT_LANDSCAPE = 200,
                          ITEM_HEIGHT_PORTRAIT  = 240;
        
        private bool isLandscape;
        public Microsoft.Phone.Controls.PageOrientation Orientation { set { 
            var oldLandscape = isLandscape;
            isLandscape = FwUtils.IsLandscape(value);
            // Only a change of the landscape flag rebuilds the layout; setting the same kind of
            // orientation again does nothing.
            if(isLandscape != oldLandscape)
                UpdateMenuGridLayout();
        } }

        public MenuTileGrid()
        {
            UpdateMenuGridLayout();
        }

        public void UpdateMenuGridLayout()
        {
            var row = 0;
            var itemHeight = GetItemHeight(isLandscape);
            var itemsPerRow = ItemsPerRow(isLandscape);
            var visibleTiles = Children.Where(x => x is IMenuTile && x.Visibility == Visibility.Visible).ToList();

            ColumnDefinitions.Clear();
            RowDefinitions.Clear();

            for (var i = 0; i < itemsPerRow; i++)
                ColumnDefinitions.Add(new ColumnDefinition());

            RowDefinitions.Add(new RowDefinition()); //add an empty row to make room for the header

            // Here row counts the tiles placed, not grid rows; each pass adds one grid row and
            // fills its columns left to right until the tiles run out. In portrait with five
            // tiles, grid rows 1, 2 and 3 are used, and the fifth tile sits alone in row 3, column
            // 0.
            while (row < visibleTiles.Count)
            {
                RowDefinitions.Add(new RowDefinition());
                var rowIndex = RowDefinitions.Count - 1;

                for (var column = 0; column < ColumnDefinitions.Count; column++)
                {
                    var child = visibleTiles.ElementAt(row) as FrameworkElement;

                    SetColumn(child, column);
                    SetRow(child, rowIndex);
                    child.Width = itemHeight;
                    child.Height = itemHeight;
                    var menuTile = child as IMenuTile;
                    menuTile.IsLandscape = isLandscape;

                    row++;
                    if (row >= visibleTiles.Count)
                        break;
                }
            }
            UpdateBorderThickness(visibleTiles);
        }

        private void UpdateBorderThickness(IList<UIElement> visibleTiles)
        {
            var BorderThickness = new Thickness(0, 0, 3, 3);
            for (var i = 0; i < visibleTiles.Count; i++)
            {
                var element = visibleTiles.ElementAt(i) as Control;
                var row = Grid.GetRow(element);
                var col = Grid.GetColumn(element);
                // Right and bottom edges are always 3, while left and top are 3 only in the first
                // column and the first tile row (grid row 1, under the header), so neighbouring
                // tiles share one 3-wide line instead of doubling it.
                element.BorderThickness = new Thickness()
                {
                    Left = (col == 0) ? 3 : BorderThickness.Left,
                    Top = (row == 1) ? 3 : BorderThickness.Top,
                    Right = +BorderThickness.Right,
                    Bottom = +BorderThickness.Bottom
                };
            }
        }

        public void SetPageNumber(uint pageNumber, int emptyRows)
        {
            var visibleTiles = Children.Where(x => x is IMenuTile && x.Visibility == Visibility.Visible).ToList();
            for (var i = 0; i < visibleTiles.Count; i++)
            {
                var tile = visibleTiles.ElementAt(i) as IMenuTile;
                // A tile is enabled only when it allows it and its index falls on the given page.
                tile.IsEnabled = tile.CanBeEnabled && IsOnPage((int)pageNumber, i, isLandscape, emptyRows);
            }
        }

        public double GetOffsetForPage(uint pageNumber, double pageHeight, bool alignToTop, int emptyRows)
        {
            // The first tile child, visible or not, supplies the margins; -1 is returned when
            // there is none.
            var firstElement = Children.FirstOrDefault(x => x is IMenuTile) as FrameworkElement;
            if (firstElement != null)
            {
                var rowsPerPage = RowsPerPage(isLandscape);
                var elementHeight = GetItemHeight(isLandscape) + firstElement.Margin.Top + firstElement.Margin.Bottom;
                
                // Page 0 adds a header margin of 60 in landscape or 80 in portrait, while later
                // pages with alignToTop add the space left below a full page of rows.
                var pageMargin = pageNumber == 0 ? (isLandscape ? 60 : 80) : 0;
                var yOffsetForAlignedBottom = pageNumber != 0 && alignToTop ? pageHeight - rowsPerPage * elementHeight : 0;
                
                var pageOffsetMargin = firstElement.Margin.Top + firstElement.Margin.Bottom + pageMargin + yOffsetForAlignedBottom;
                
                // In portrait with zero margins and emptyRows 1, page 0 gives 2 × 240 + 80 = 560;
                // page 1 with alignToTop and pageHeight 800 gives 5 × 240 + (800 − 720) = 1280.
                var numberOfRowsToOffset = ((int)pageNumber + 1) * rowsPerPage - emptyRows;
                return elementHeight * numberOfRowsToOffset + pageOffsetMargin;
            }
            return -1;
        }

        public uint MaxPageNumber(int emptyRows)
        {
            var nVisibleTiles = Children.Count(x => x is IMenuTile && x.Visibility == Visibility.Visible);
            var itemsPerRow = ItemsPerRow(isLandscape);
            var rowsPerPage = RowsPerPage(isLandscape);
            
            // Both divisions round up, so the result is the number of pages. In portrait with five
            // tiles and emptyRows 1: 2 full rows + 1 partial row + 1 empty row = 4 rows, which
            // gives 1 full page + 1 partial page = 2.
            var rows = nVisibleTiles / itemsPerRow;
            var extraRow = (nVisibleTiles % itemsPerRow) != 0 ? 1 : 0;

            var nRows = rows + extraRow + emptyRows;

            var pages = nRows / rowsPerPage;
            var extraPage = (nRows % rowsPerPage) != 0 ? 1 : 0;

            return (uint) (pages + extraPage);
        }

        private static int RowsPerPage(bool isLandscape)
        {
            return isLandscape ? ROWS_PER_PAGE_LANDSCAPE : ROWS_PER_PAGE_PORTRAIT;
        }

        private static int ItemsPerRow(bool isLandscape)
        {
            return isLandscape ? ITEMS_PER_ROW_LANDSCAPE : ITEMS_PER_ROW_PORTRAIT;
        }

        private static int GetItemHeight(bool isLandscape)
        {
            return isLandscape ? ITEM_HEIGHT_LANDSCAPE : ITEM_HEIGHT_PORTRAIT;
        }

        private static bool IsOnPage(int page, int index, bool isLandscape, int emptyRows)
        {
            var itemsPerRow = ItemsPerRow(isLandscape);
            var itemsPerPage = RowsPerPage(isLandscape) * itemsPerRow;

            // Empty rows pull the page window back by whole rows. In portrait with emptyRows 1,
            // page 0 covers indices −2 to 3, so tiles 0–3, and page 1 covers 4–9.
            var lowerValue = itemsPerPage * page - emptyRows * itemsPerRow;
            var upperValue = itemsPerPage * (page + 1) - emptyRows * itemsPerRow;
            return index >= lowerValue && index < upperValue;
        }
    }
}
