// --------------------------------------------------------------------------
// <summary>
//   This class implements the PickList used when picking from ALS data lists (Country, State, City, etc)
// or any list collections provided by the user
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using CydeNo.OneWorld;

    /// <summary>
    /// The picklist
    /// </summary>
    public partial class PickList : INotifyPropertyChanged
    {
        /// <summary>
        /// The query property
        /// </summary>
        public static readonly DependencyProperty QueryProperty =
            DependencyProperty.Register(
            "Query",
            typeof(string),
            typeof(PickList),
            new PropertyMetadata(null));

        /// <summary>
        /// The visible item count property
        /// </summary>
        public static readonly DependencyProperty VisibleItemCountProperty =
            DependencyProperty.Register(
            "VisibleItemCount",
            typeof(int),
            typeof(PickList),
            new PropertyMetadata(OnVisibleItemCountChanged));

        /// <summary>
        /// The maximum height
        /// </summary>
        private int maxHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="PickList" /> class.
        /// </summary>
        public PickList()
        {
            this.InitializeComponent();

            // The XAML bindings to Items and MaximumListBoxHeight resolve against this control.
            this.LayoutRoot.DataContext = this;
            this.Items = new ObservableCollection<string>();

            // Dark theme: no border. Light theme: a 3-pixel border on left, right and bottom, plus
            // the margin shift below.
            if ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible)
            {
                this.ItemList.BorderThickness = new Thickness(0);
            }
            else
            {
                this.ItemList.BorderThickness = new Thickness(3, 0, 3, 3);

                // this is an adjustment to compensate for the picklist top border
                this.LayoutRoot.Margin = new Thickness(
                    this.LayoutRoot.Margin.Left,
                    this.LayoutRoot.Margin.Top - 2, 
                    this.LayoutRoot.Margin.Right, 
                    this.LayoutRoot.Margin.Bottom);
            }

            // Every change to the collection is passed on as a change of Items; Dispose removes
            // this handler.
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ObservableCollection<string> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the VisibleItemCount dependency property
        /// </summary>
        /// <value>
        /// The visible item count.
        /// </value>
        public int VisibleItemCount
        {
            get
            {
                return (int)this.GetValue(VisibleItemCountProperty);
            }

            set 
            {
                this.SetValue(VisibleItemCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the search query
        /// </summary>
        /// <value>
        /// The query.
        /// </value>
        public string Query
        {
            get 
            {
                return (string)this.GetValue(QueryProperty);
            }

            set
            {
                this.SetValue(QueryProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Maximum height of the list box. This should be set to half
        /// of the application height initially and reset when the window orientation changes.
        /// </summary>
        /// <value>
        /// The height of the maximum list box.
        /// </value>
        public int MaximumListBoxHeight
        {
            get
            {
                // 0 means no height has been set. The fallback is the full current height of the
                // application content, read again on every get.
                if (this.maxHeight == 0)
                {
                    return (int)Application.Current.Host.Content.ActualHeight;
                }

                return this.maxHeight;
            }

            set
            {
                // Setting 0 brings back the fallback height.
                this.maxHeight = value;

                // Raised so the ListBox MaxHeight binding reads the new value.
                this.OnPropertyChanged("MaximumListBoxHeight");
            }
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        public void Clear()
        {
            this.Items.RemoveAll();
        }

        /// <summary>
        /// Cleanup PickList resources.
        /// </summary>
        public void Dispose()
        {
            // Only detaches the collection handler; the items stay in the list.
            this.Items.CollectionChanged -= this.OnItemsCollectionChanged;
        }

        /// <summary>
        /// Called when [visible item count changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event data for dependency property changed events</param>
        private static void OnVisibleItemCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            PickList pickList = sender as PickList;
            if (pickList != null)
            {
                // 55 pixels per visible row, e.g. 4 items give a maximum height of 220. A count of
                // 0 stores 0, which brings back the full-height fallback.
                pickList.MaximumListBoxHeight = pickList.VisibleItemCount * 55;
            }
        }

        /// <summary>
        /// Handling the property changed notifications
        /// </summary>
        /// <param name="property">Property to send notifications for</param>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Called when [items collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Listeners of PropertyChanged see each collection change as a change of Items.
            this.OnPropertyChanged("Items");
        }
    }
}
