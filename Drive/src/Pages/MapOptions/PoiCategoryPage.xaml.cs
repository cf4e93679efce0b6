/*
 * Code-behind for a page that exposes its XAML scroll container and lets callers append check box
 * list items to a named panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Drive.Pages.MapOptions.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Controls;

namespace Drive.Pages.MapOptions
{
    public partial class PoiCategoryPage : ApplicationPage, IPoiCategoryPage
    {
        public PoiCategoryPage()
        {
            InitializeComponent();
        }
         
        /// <summary>
        /// Returns the XAML-named element, which is only set once InitializeComponent has run in
        /// the constructor.
        /// </summary>
        public ScrollableContainer PageScrollableContainer => ScrollableContainer;

        public void AddPoiCategoryListItem(CheckBoxListItem listElement)
        {
            PoiCategoryItemContainer.Children.Add(listElement);
        }
    }
}
