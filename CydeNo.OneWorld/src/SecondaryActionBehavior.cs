using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Base for all info bubble actions
    /// </summary>
    public abstract class SecondaryActionBehavior : Behavior<InfoBubbleBase>
    {
        private readonly ColumnDefinition actionColumn;
        private IFlippable bubbleData;

        /// <summary>
        /// Creates a new instance of SecondaryActionBehavior
        /// </summary>
        protected SecondaryActionBehavior()
        {
            // One column instance is kept so that the same object can be found and removed again
            // on detach.
            actionColumn = new ColumnDefinition { Width = GridLength.Auto };
        }

        /// <summary>
        /// Occurs when Data property is changing.
        /// </summary>
        protected event EventHandler DataChanging;

        /// <summary>
        /// Occurs when data property is changes
        /// </summary>
        protected event EventHandler DataChanged;

        /// <summary>
        /// Contains data needed to build the action bubble.
        /// </summary>
        public IFlippable BubbleData
        {
            get
            {
                return bubbleData;
            }
            set
            {
                // Assigning the same reference raises no events.
                if (ReferenceEquals(bubbleData, value))
                {
                    return;
                }

                // DataChanging fires while the old data is still readable, and DataChanged after
                // the new data is stored.
                if (DataChanging != null)
                {
                    DataChanging(this, EventArgs.Empty);
                }

                bubbleData = value;

                if (DataChanged != null)
                {
                    DataChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Add the additional column for the error column.
        /// </summary>
        /// <returns>
        /// Column index.
        /// </returns>
        protected int AddColumn()
        {
            if (AssociatedObject == null)
            {
                // Returns zero when not attached, which equals the index of the first column.
                return 0;
            }

            // An empty grid first gets a star column so the content fills the rest and the action
            // column sits after it at index 1.
            if (AssociatedObject.RootContent.ColumnDefinitions.Count == 0)
            {
                AssociatedObject.RootContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // A column can belong to only one collection, so calling this twice without detaching
            // throws.
            AssociatedObject.RootContent.ColumnDefinitions.Add(actionColumn);

            return AssociatedObject.RootContent.ColumnDefinitions.IndexOf(actionColumn);
        }

        /// <summary>
        /// Called when this behavior is detached from its associated object.
        /// </summary>
        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.RootContent.ColumnDefinitions.Remove(actionColumn);
            }

            base.OnDetaching();
        }
    }
}
