namespace CydeNo.OneWorld.Venue.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Phone.Controls.Primitives;

    /// <summary>
    /// Looping list of a building's floors: collapsed it shows the selected floor in one item, a
    /// tap expands it to show the floors around it and a second tap collapses it again. The floors
    /// show by their names.
    /// </summary>
    internal class FloorSelector : ContentControl
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(ILoopingSelectorDataSource), typeof(FloorSelector), new PropertyMetadata(null, OnDataSourceChanged));

        public static readonly DependencyProperty ItemSizeProperty =
            DependencyProperty.Register("ItemSize", typeof(Size), typeof(FloorSelector), new PropertyMetadata(new Size(80, 80)));

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(FloorSelector), new PropertyMetadata(false, OnIsExpandedChanged));

        public FloorSelector()
        {
            this.Tap += (sender, e) => this.IsExpanded = !this.IsExpanded;
        }

        /// <summary>
        /// Raised after IsExpanded has changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler IsExpandedChanged;

        public ILoopingSelectorDataSource DataSource
        {
            get { return (ILoopingSelectorDataSource)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Size of one floor item.
        /// </summary>
        public Size ItemSize
        {
            get { return (Size)this.GetValue(ItemSizeProperty); }
            set { this.SetValue(ItemSizeProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        private static void OnIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var selector = (FloorSelector)sender;
            selector.ShowFloors();
            var handler = selector.IsExpandedChanged;
            if (handler != null)
            {
                handler(selector, e);
            }
        }

        private static void OnDataSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var selector = (FloorSelector)sender;
            if (e.OldValue != null)
            {
                ((ILoopingSelectorDataSource)e.OldValue).SelectionChanged -= selector.OnSelectionChanged;
            }

            if (e.NewValue != null)
            {
                ((ILoopingSelectorDataSource)e.NewValue).SelectionChanged += selector.OnSelectionChanged;
            }

            selector.ShowFloors();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowFloors();
        }

        /// <summary>
        /// Collapsed: the selected floor's name; expanded: the names of all floors, highest first.
        /// </summary>
        private void ShowFloors()
        {
            var floors = this.DataSource as FloorLoopingDataSource;
            var selected = floors != null ? floors.SelectedItem as Dto.Floor : null;
            if (floors == null || floors.Items == null)
            {
                this.Content = null;
            }
            else
            {
                this.Content = this.IsExpanded ? string.Join(" ", floors.Items.Select(f => f.Name)) : selected != null ? selected.Name : null;
            }
        }
    }
}
