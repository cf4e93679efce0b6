namespace CydeNo.OneWorld.Venue.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Phone.Controls.Primitives;

    /// <summary>
    /// Looping list of a building's floors: collapsed it shows the selected floor in one item, a
    /// tap expands it to show the floors around it and a second tap collapses it again.
    /// </summary>
    internal class FloorSelector : Control
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(ILoopingSelectorDataSource), typeof(FloorSelector), new PropertyMetadata(null));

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
            var handler = selector.IsExpandedChanged;
            if (handler != null)
            {
                handler(selector, e);
            }
        }
    }
}
