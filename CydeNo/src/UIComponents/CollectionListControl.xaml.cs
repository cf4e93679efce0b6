namespace CydeNo.UIComponents
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Phone.Controls;
    using CydeNo.Services.Entities;
    using CydeNo.Services;
    using CydeNo.Threading;
    using CydeNo.UIProcess.Commands;

    /// <summary>
    /// Displays a list of collections.
    /// </summary>
    public partial class CollectionListControl
    {
        /// <summary>
        /// Identifies the <see cref="ItemTappedCommand"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemTappedCommandProperty = DependencyProperty.Register("ItemTappedCommand", typeof(ICommand), typeof(CollectionListControl), null);

        /// <summary>
        /// Identifies the <see cref="RenameCollectionCommand"/> dependency property
        /// </summary>
        public static readonly DependencyProperty RenameCollectionCommandProperty = DependencyProperty.Register("RenameCollectionCommand", typeof(ICommand), typeof(CollectionListControl), null);

        /// <summary>
        /// Identifies the <see cref="DeleteCollectionCommand"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DeleteCollectionCommandProperty = DependencyProperty.Register("DeleteCollectionCommand", typeof(ICommand), typeof(CollectionListControl), null);

        /// <summary>
        /// Identifies the <see cref="Items"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(IList<Collection>), typeof(CollectionListControl), null);

        /// <summary>
        /// Identifies the <see cref="State"/> dependency property
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(VisualState), typeof(CollectionListControl), new PropertyMetadata(VisualState.Loading));

        /// <summary>
        /// Represents the state the control should be in
        /// </summary>
        public enum VisualState
        {
            /// <summary>
            /// the loading state
            /// </summary>
            Loading,

            /// <summary>
            /// the first time use experiance state
            /// without collections
            /// </summary>
            FTU,

            /// <summary>
            /// the get started state
            /// with collection
            /// </summary>
            GetStarted,

            /// <summary>
            /// a empty collection list
            /// </summary>
            Empty,

            /// <summary>
            /// the collection list
            /// </summary>
            List,

            /// <summary>
            /// the multi selection state
            /// </summary>
            MultiSelection
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionListControl"/> class.
        /// </summary>
        public CollectionListControl()
        {
            this.InitializeComponent();
            // The data context is set on LayoutRoot, not on the control. The state triggers and
            // lists bind to this control's State and Items, and the control's own DataContext
            // stays free for the hosting page.
            LayoutRoot.DataContext = this;
            // Default commands. A host binding or assignment replaces them.
            DeleteCollectionCommand = new DeleteCollectionCommand(ScbeService.Current, new MessageBoxAdapter(), null);
            RenameCollectionCommand = new CydeNo.UIProcess.Commands.RenameCollectionCommand(null);
            // Both intro texts are hidden on the China variant and shown everywhere else.
            EmptyCollectionsIntroMessage.Visibility = FtuCollectionsIntroMessage.Visibility = CydeNo.OneWorld.ChinaConfiguration.IsChinaVariant ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets a value indicating the state of the control
        /// </summary>
        public VisualState State
        {
            get
            {
                return (VisualState)this.GetValue(StateProperty);
            }

            set
            {
                this.SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the items to show
        /// </summary>
        public IList<Collection> Items
        {
            get
            {
                return (IList<Collection>)GetValue(ItemsProperty);
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the selected items when <see cref="State"/> is <see cref="VisualState.MultiSelection"/>
        /// </summary>
        public IList<Collection> SelectedItems
        {
            get
            {
                // Returns a new list on each call. Changing it does not change the selection.
                return MultiSelector.SelectedItems.OfType<Collection>().ToList();
            }

            set
            {
                // The selection is cleared first, so assigning replaces it rather than adding to
                // it. When the value or Items is null, nothing stays selected.
                MultiSelector.SelectedItems.Clear();

                if (value == null || Items == null)
                {
                    return;
                }

                // Only entries also found in Items are selected. Contains uses the default
                // equality of Collection, not name comparison.
                var matchingCollections = value.Where(c => Items.Contains(c)).ToList();

                foreach (var selectedItem in matchingCollections)
                {
                    MultiSelector.SelectedItems.Add(selectedItem);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the command to execute when a item is tapped
        /// </summary>
        public ICommand ItemTappedCommand
        {
            get
            {
                return (ICommand)this.GetValue(ItemTappedCommandProperty);
            }

            set
            {
                this.SetValue(ItemTappedCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the command to execute when a item shall be renamed
        /// </summary>
        public ICommand RenameCollectionCommand
        {
            get
            {
                return (ICommand)this.GetValue(RenameCollectionCommandProperty);
            }

            set
            {
                this.SetValue(RenameCollectionCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the command to execute when a item shall be deleted
        /// </summary>
        public ICommand DeleteCollectionCommand
        {
            get
            {
                return (ICommand)this.GetValue(DeleteCollectionCommandProperty);
            }

            set
            {
                this.SetValue(DeleteCollectionCommandProperty, value);
            }
        }

        /// <summary>
        /// The opened context menu is disconnected from the visual tree but the DataContext is still set.
        /// When switch to export list only mode the main datacontext is changed to the export list only mode viewmodel
        /// and would change the data in the context menu too.
        /// </summary>
        /// <param name="sender">The context menu</param>
        /// <param name="e">The event arguments.</param>
        private void ContextMenuUnload(object sender, RoutedEventArgs e)
        {
            ContextMenu conMen = sender as ContextMenu;
            // ClearValue runs on a later dispatcher pass, after the Unloaded handling has
            // finished.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (conMen != null)
                    {
                        conMen.ClearValue(DataContextProperty);
                    }
                });
        }
    }
}
