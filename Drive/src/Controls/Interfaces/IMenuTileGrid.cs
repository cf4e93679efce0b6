namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Lays out the menu tiles in pages. The same emptyRows value should be passed to every member,
    /// because page offsets and the page count depend on it.
    /// </summary>
    public interface IMenuTileGrid
    {
        /// <summary>
        /// Calculates menu grid movement per Page.
        /// </summary>
        /// <param name="pageNumber">Page number.</param>
        /// <param name="pageHeight">The height of the parent page.</param>
        /// <param name="alignTop">True when the top of the fullscreen panel should be aligned with the tap.</param>
        /// <param name="emptyRows">empty rows at the bottom of the pages.</param>
        double GetOffsetForPage(uint pageNumber, double pageHeight, bool alignTop, int emptyRows);

        /// <summary>
        /// Sets the actual page type.
        /// </summary>
        /// <param name="pageNumber">Target page number.</param>
        /// <param name="emptyRows">empty rows at the bottom of the pages.</param>
        void SetPageNumber(uint pageNumber, int emptyRows);

        /// <summary>
        /// Revalauates the grid.
        /// </summary>
        void UpdateMenuGridLayout();

        /// <summary>
        /// Maximum page number.
        /// </summary>
        /// <param name="emptyRows">empty rows at the bottom of the pages.</param>
        /// <returns>Max page number.</returns>
        uint MaxPageNumber(int emptyRows);
    }
}
