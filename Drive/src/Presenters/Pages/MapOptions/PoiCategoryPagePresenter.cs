/*
 * Lets the user choose map POI categories, with one checkbox per PoiCategoryBundle value, and
 * keeps a working selection list in step with the checkboxes. The selection starts as a copy of
 * the map settings, is saved to page state and restored after tombstoning, and is written to the
 * map settings when back is pressed. While the page is shown, a settings-storage failure opens the
 * disk-full dialog, and accepting that dialog lets the page close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using System.ComponentModel;
using Microsoft.Phone.Controls;

namespace Drive.Presenters.Pages.MapOptions
{
    public class PoiCategoryPagePresenter : ApplicationPagePresenter
    {
        private IPoiCategoryPage poiCategoryPage;
        private IMapSettingsService mapSettings;
        private ISettingsStorageService settingStorage;
        /// <summary>
        /// Working selection. The Checked and Unchecked handlers add and remove its entries.
        /// </summary>
        private List<PoiCategoryBundle> poiCategorySelection;
        /// <summary>
        /// Links each checkbox to its category, so the handlers can find which category was
        /// toggled.
        /// </summary>
        private Dictionary<CheckBoxListItem, PoiCategoryBundle> poiCategoryItems;
        /// <summary>
        /// Set once the disk-full dialog is accepted. After that, back presses are no longer
        /// cancelled.
        /// </summary>
        private bool isSettingsFailedDialogAccepted;

        public override void Setup(IPage page)
        {
            mapSettings = ApplicationContext.Services.MapSettings;
            settingStorage = ApplicationContext.Services.Storage;

            poiCategoryPage = (IPoiCategoryPage)page;
            poiCategoryPage.NavigatedTo += OnNavigatedTo;
            poiCategoryPage.NavigatedFrom += OnNavigatedFrom;
            poiCategoryPage.OrientationChanged += OnOrientationChanged;
            poiCategoryPage.BackKeyPress += OnBackKeyPressed;

            poiCategoryItems = new Dictionary<CheckBoxListItem, PoiCategoryBundle>();
            poiCategorySelection = new List<PoiCategoryBundle>();
            SetupInitialPageValues();
        }

        private void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            // Back is cancelled when the categories read back from settings differ from the
            // selection in count or members, unless the disk-full dialog was accepted.
            mapSettings.PoiCategories = poiCategorySelection;
            var poiCategoriesChanged = mapSettings.PoiCategories.Count == poiCategorySelection.Count &&
                                       !mapSettings.PoiCategories.Except(poiCategorySelection).Any();

            if (!poiCategoriesChanged && !isSettingsFailedDialogAccepted)
                e.Cancel = true;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            poiCategoryPage.PageScrollableContainer.LoadStateFrom(poiCategoryPage.PageState);
            if (poiCategoryPage.ComingBackFromTombstoning)
            {
                // After tombstoning, the saved selection replaces the one from settings, and the
                // checkboxes are set to match.
                var savedSelection = FwUtils.LoadValueFrom<List<PoiCategoryBundle>>(poiCategoryPage.PageState, "poiCategorySelection");

                foreach (var item in poiCategoryItems)
                {
                    // Setting IsChecked raises Checked or Unchecked, which change only the old
                    // selection that is replaced below.
                    item.Key.IsChecked = savedSelection.Contains(item.Value);
                }
                poiCategorySelection = savedSelection;
            }

            // Subscribed on each arrival and removed on each departure, so failures are reported
            // only while this page is shown.
            settingStorage.SettingsFailedEvent += OnSettingsFailedEvent;
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            poiCategoryPage.PageScrollableContainer.SaveStateTo(poiCategoryPage.PageState);

            // The selection is kept for restoring after tombstoning only when the page is left by
            // something other than back.
            if (e.NavigationMode != NavigationMode.Back)
                FwUtils.SaveValueTo<List<PoiCategoryBundle>>(poiCategoryPage.PageState, "poiCategorySelection", poiCategorySelection);
            
            settingStorage.SettingsFailedEvent -= OnSettingsFailedEvent;
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            poiCategoryPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void OnPoiCategoryItemUnchecked(object sender, RoutedEventArgs e)
        {
            var poiCategoryItem = (CheckBoxListItem)sender;
            var supportedPoiCategory = poiCategoryItems[poiCategoryItem];
            poiCategorySelection.Remove(supportedPoiCategory);
        }

        private void OnPoiCategoryItemChecked(object sender, RoutedEventArgs e)
        {
            var poiCategoryItem = (CheckBoxListItem)sender;
            var poiCategory = poiCategoryItems[poiCategoryItem];
            poiCategorySelection.Add(poiCategory);
        }

        private void OnSettingsFailedEvent(object sender, EventArgs e)
        {
            CommonDialogHelper.ShowDiskFullErrorDialog(() =>
            {            
                // Set first, so later back presses pass OnBackKeyPressed even when the settings
                // still differ.
                isSettingsFailedDialogAccepted = true;
                NavigationHelper.PopBack();
            }, poiCategoryPage as ApplicationPage);
        }

        private void CreatePoiCategoryItem(PoiCategoryBundle supportedPoiCategory)
        {
            var imageUri = PoiCategoryHelper.GetPoiCategorListItemImageUri(supportedPoiCategory);
            ImageSource imageSource = null;

            if (imageUri != null)
                imageSource = new BitmapImage(imageUri);

            // IsChecked is set in the initializer, before the handlers are attached, so the
            // initial state does not add the category to the selection a second time.
            var item = new CheckBoxListItem()
            {
                Title = PoiCategoryHelper.GetPoiCategoryBundleTitle(supportedPoiCategory),
                ImageSource = imageSource,
                IsChecked = poiCategorySelection.Contains(supportedPoiCategory),
                Style = AppResources.Get<Style>("RealCheckBoxListItemStyle")
            };

            item.Checked += OnPoiCategoryItemChecked;
            item.Unchecked += OnPoiCategoryItemUnchecked;

            poiCategoryItems.Add(item, supportedPoiCategory);
        }

        private void SetupInitialPageValues()
        {
            // The selection must be filled before the items are created, because each item's
            // initial check state is read from it.
            foreach (var poiCategory in mapSettings.PoiCategories)
                poiCategorySelection.Add(poiCategory);

            // Creates one item per enum value, but the page lists them by title, not in enum
            // order.
            foreach (var value in Enum.GetValues(typeof(PoiCategoryBundle)))
                CreatePoiCategoryItem((PoiCategoryBundle)value);

            foreach (var item in poiCategoryItems.Keys.OrderBy(x => x.Title))
                poiCategoryPage.AddPoiCategoryListItem(item);
        }
    }
}
