/*
 * Supplies floors to a looping selector from the Items list. It steps forward and backward through
 * the list without wrapping, and it clamps a newly selected floor to the Index range of the first
 * and last items. The base class stores the selection and raises its change event.
 */
using System.Collections.Generic;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.Controls
{
    public class FloorLoopingDataSource : LoopingDataSourceBase
    {
        public List<Floor> Items { get; set; }

        public override object SelectedItem
        {
            get
            {
                return base.SelectedItem;
            }
            set
            {
                // Values that are not a Floor are ignored, and so is any value while Items is null
                // or empty, so the selection and its event stay unchanged.
                if (value is Floor && this.Items != null && this.Items.Count > 0)
                {
                    var selectedFloor = value as Floor;
                    var firstFloor = Items[0];
                    var lastFloor = Items[this.Items.Count - 1];

                    // With Items indexed [3, 2, 1], selecting a floor with Index 5 stores the
                    // first item (3), and selecting one with Index -1 stores the last item (1).
                    if (selectedFloor.Index > firstFloor.Index)
                    {
                        selectedFloor = firstFloor;
                    }

                    if (selectedFloor.Index < lastFloor.Index)
                    {
                        selectedFloor = lastFloor;
                    }

                    base.SelectedItem = selectedFloor;
                }
            }
        }

        public override object GetNext(object relativeTo)
        {
            if (this.Items != null && this.Items.Count > 0 && relativeTo is Floor)
            {
                int indexOfRelativeFloor = this.Items.IndexOf((Floor)relativeTo);
                // Returns null on the last item or for a floor not found in Items, so the selector
                // stops there instead of looping around.
                if (indexOfRelativeFloor >= 0 && indexOfRelativeFloor < (this.Items.Count - 1))
                {
                    return this.Items[indexOfRelativeFloor + 1];
                }
            }

            return null;
        }

        public override object GetPrevious(object relativeTo)
        {
            if (this.Items != null && this.Items.Count > 0 && relativeTo is Floor)
            {
                int indexOfRelativeFloor = this.Items.IndexOf((Floor)relativeTo);
                if (indexOfRelativeFloor > 0 && indexOfRelativeFloor < this.Items.Count)
                {
                    return this.Items[indexOfRelativeFloor - 1];
                }
            }

            return null;
        }
    }
}
