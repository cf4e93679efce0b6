/*
 * Shows commutes as a pivot whose first page is the edit pivot item from the page markup, followed
 * by the pivot items supplied through PivotItems. Beside the pivot, a list box holds the commute
 * elements, a create button and a no-commutes message. The constructor builds those two controls,
 * keeps the edit item and empties the pivot, so later ItemsSource assignments start from an empty
 * Items collection. Pivot selections are reported outward through PivotSelectionChanged, and
 * create-button clicks through CreateCommuteButtonClick.
 */
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Strings = Drive.Common.Assets.i18n.StringResources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Drive.Pages.Interfaces;

namespace Drive.Pages
{
    public partial class CommuteListPage : ApplicationPage, ICommuteListPage
    {
        /// <summary>
        /// Handlers attach straight to the button's Click event; the button already exists because
        /// the constructor creates it.
        /// </summary>
        public event RoutedEventHandler CreateCommuteButtonClick
        {
            add { createCommuteButton.Click += value; }
            remove { createCommuteButton.Click -= value; }
        }

        public event EventHandler<PivotItem> PivotSelectionChanged;

        public List<PivotItem> PivotItems
        {
            set
            {
                // The edit item is inserted into the caller's own list, so that list gains it at
                // index 0; passing the same list twice would add it twice.
                value.Insert(0, editPivotItem);
                this.CommutesPivot.ItemsSource = value;
            }
        }

        private PivotItem editPivotItem;
        private List<UIElement> allElements;

        private Button createCommuteButton;
        private TextBlock noCommutesAvailableText;

        public CommuteListPage()
        {
            InitializeComponent();
            SetupEditPivotItemAndClearContainer();
            CommutesPivot.SelectionChanged += OnCommutesPivotSelectionChanged;
        }

        public void SetupAllCommuteItems(List<UIElement> items)
        {
            allElements = new List<UIElement>();

            allElements.AddRange(items);
            allElements.Add(createCommuteButton);
            allElements.Add(noCommutesAvailableText);

            // An empty list shows the message; otherwise the message stays in the list but
            // collapsed, and the button always follows the commute items.
            bool showNoCommutesAvailableText = items.Count == 0;
            noCommutesAvailableText.Visibility = showNoCommutesAvailableText ? Visibility.Visible : Visibility.Collapsed;

            PageElementsListBox.ItemsSource = allElements;
        }

        public void SelectPivot(PivotItem pivotItem)
        {
            CommutesPivot.SelectedItem = pivotItem;
        }

        private void OnCommutesPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is reported; a change with no added item raises
            // nothing.
            var selectedPivotItem = e.AddedItems.Cast<PivotItem>().FirstOrDefault();
            if (PivotSelectionChanged != null && selectedPivotItem != null)
            {
                PivotSelectionChanged(this, selectedPivotItem);
            }
        }

        private void SetupEditPivotItemAndClearContainer()
        {
            CreateNonCommuteItemList();
            editPivotItem = this.EditPivotItem;
            // Items are cleared after the edit item is captured so the pivot can take its pages
            // through ItemsSource, which an items control does not accept while Items holds
            // children.
            CommutesPivot.Items.Clear();
        }

        private void CreateNonCommuteItemList()
        {
            createCommuteButton = new Button
            {
                Height = 104,
                Margin = new Thickness(0, 42, 0, 24),
                Style = AppResources.Get<Style>("Win8DarkButtonStyle"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Content = Strings.WP_Drive_MyCommute_button_1
            };

            noCommutesAvailableText = new TextBlock
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Visible,
                TextWrapping = TextWrapping.Wrap,
                Text = Strings.WP_Drive_Recent_None
            };
        }
    }
}
