/*
 * POI category page contract: a scroll container and a call that adds one CheckBoxListItem per
 * category.
 */
using Drive.FrameworkExtensions;
using Drive.Controls;

namespace Drive.Pages.MapOptions.Interfaces
{
    public interface IPoiCategoryPage : IPage
    {
        ScrollableContainer PageScrollableContainer { get; }

        void AddPoiCategoryListItem(CheckBoxListItem listElement);
    }
}
