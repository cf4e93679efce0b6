using Drive.FrameworkExtensions;
using Point = Windows.Foundation.Point;

namespace Drive.Entities
{
    /// <summary>
    /// Map pin images for destinations by category, favourite and selection state.
    /// </summary>
    public static class CategoryImageHelper
    {
        /// <summary>
        /// Category given to places whose category is not in the numeric scheme.
        /// </summary>
        private const int DEFAULT_CATEGORY_ID = 9000284;

        /// <summary>
        /// Image bytes of the pin: the unknown-place pin for category -1, a favourite or a plain
        /// pin otherwise, each with a selected variant.
        /// </summary>
        public static byte[] GetMapIconPixels(int categoryId, bool isFavorite, bool isSelected)
        {
            string name = categoryId == -1 ? "map.pin.unknown" : isFavorite ? "map.pin.favorite" : "map.pin";
            return FwUtils.ReadImageData("Assets/Images/" + name + (isSelected ? "_selected" : "") + ".png");
        }

        /// <summary>
        /// The pin's tip, from the app resources.
        /// </summary>
        public static Point GetAnchorPoint()
        {
            var point = AppResources.Get<System.Windows.Point>("UI_PinIconAnchorPoint");
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Text category ids of the sync server have no numeric counterpart: they get the default
        /// category.
        /// </summary>
        public static int ConvertNewToOldCategory(string newCategoryId)
        {
            return DEFAULT_CATEGORY_ID;
        }
    }
}
