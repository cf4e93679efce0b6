/*
 * Base for looping-selector data sources: subclasses supply the neighbour lookups, and this class
 * stores the selected item and raises SelectionChanged with the old and new items. Overriding
 * setters keep the notification by assigning base.SelectedItem.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Primitives;

namespace CydeNo.OneWorld.Venue.Controls
{
    public abstract class LoopingDataSourceBase : ILoopingSelectorDataSource
    {
        private object selectedItem;

        public abstract object GetNext(object relativeTo);

        public abstract object GetPrevious(object relativeTo);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public virtual object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                // The comparison is by reference on object, so assigning the same instance raises
                // nothing, while a distinct but equal instance still raises the event.
                if (value != this.selectedItem)
                {
                    object oldItem = this.selectedItem;
                    this.selectedItem = value;
                    this.OnSelectionChanged(oldItem, this.selectedItem);
                }
            }
        }

        protected virtual void OnSelectionChanged(object oldSelectedItem, object newSelectedItem)
        {
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                // The old and new items each go in a one-element array, even when they are null.
                handler(this, new SelectionChangedEventArgs(new object[] { oldSelectedItem }, new object[] { newSelectedItem }));
            }
        }
    }
}
