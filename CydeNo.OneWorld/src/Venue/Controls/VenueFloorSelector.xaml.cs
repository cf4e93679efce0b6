/*
 * Shows a floor selector for a BuildingCollection. Its visibility and height follow that model.
 * IsVisible is bound to the model's FloorsVisibility, and each change switches between the
 * VisibleSelector and HiddenSelector visual states. The height is recomputed when the selector
 * expands or collapses and when the model reports a new SelectedBuilding.
 */
namespace CydeNo.OneWorld.Venue.Controls
{
    using System.ComponentModel;
    using System.Windows.Data;

    using CydeNo.OneWorld.Venue.ViewModels;

    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal partial class VenueFloorSelector : UserControl
    {
        private BuildingCollection buildingCollection;

        public VenueFloorSelector(BuildingCollection buildingCollection)
        {
            // This must run first, because StopGesturesBubbling uses the Selector element that it
            // creates.
            this.InitializeComponent();
            this.InitializeDataContext(buildingCollection);
            
            Extensions.StopGesturesBubbling(this.Selector);
        }

        public Visibility IsVisible
        {
            get { return (Visibility)this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(Visibility), typeof(VenueFloorSelector), new PropertyMetadata(OnVisibilityChanged));

        private static void OnVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VenueFloorSelector element = sender as VenueFloorSelector;
            var value = (Visibility)e.NewValue;
            VisualStateManager.GoToState(element, value == Visibility.Visible ? "VisibleSelector" : "HiddenSelector", true);
        }

        private void InitializeDataContext(BuildingCollection model)
        {
            this.buildingCollection = model;
            this.DataContext = this.buildingCollection;

            // The binding makes FloorsVisibility drive IsVisible, and through it the visual state.
            this.SetBinding(IsVisibleProperty, new Binding { Source = this.buildingCollection, Path = new PropertyPath("FloorsVisibility") });
            this.buildingCollection.PropertyChanged += this.BuildingCollectionPropertyChanged;
        }

        private void BuildingCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedBuilding")
            {
                // The current expansion state is passed on unchanged. Only the item count may have
                // changed, so the height is recomputed.
                this.ChangeHeight(this.Selector.IsExpanded);
            }
        }

        private void SelectorIsExpandedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ChangeHeight((bool)e.NewValue);
        }

        private void ChangeHeight(bool isExpanded)
        {
            // Returns early while the selector has no data source yet.
            var dataSource = (FloorLoopingDataSource)this.Selector.DataSource;
            if (dataSource == null)
            {
                return;
            }

            var itemHeight = this.Selector.ItemSize.Height;
            // For example, with an item height of 40 and 3 items: 2·40·3+40 = 280, which is capped
            // to 5·40+32 = 232. With 1 item the result is 120, which is under the cap.
            var selectorHeight = 2 * itemHeight * dataSource.Items.Count + itemHeight ;
            var expandedHeight = Math.Min(selectorHeight, 5 * itemHeight + 32);

            // When collapsed, the root is exactly one item tall.
            this.LayoutRoot.Height = isExpanded ? expandedHeight : itemHeight;
        }
    }
}
