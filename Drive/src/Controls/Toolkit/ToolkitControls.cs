// Stand-in for the phone toolkit controls that the program compiles under its own namespace: the phone stand-in's toolkit controls.
namespace Drive.Controls.Toolkit
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class ToggleSwitch : Microsoft.Phone.Controls.ToggleSwitch
    {
    }

    public class PerformanceProgressBar : Microsoft.Phone.Controls.PerformanceProgressBar
    {
    }

    public class WrapPanel : Microsoft.Phone.Controls.WrapPanel
    {
    }

    public class MenuItem : Microsoft.Phone.Controls.MenuItem
    {
    }

    public class ContextMenu : Microsoft.Phone.Controls.ContextMenu
    {
        /// <summary>
        /// Ends the menu's opening animation at once (nothing is animated here).
        /// </summary>
        public void FinalizeBackgroundResizeStoryboard()
        {
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = Microsoft.Phone.Controls.ContextMenuService.ContextMenuProperty;

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(element) as ContextMenu;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            Microsoft.Phone.Controls.ContextMenuService.SetContextMenu(element, value);
        }
    }

    /// <summary>
    /// Picks one of its items; the selected one is shown.
    /// </summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty ItemCountThresholdProperty =
            DependencyProperty.Register("ItemCountThreshold", typeof(int), typeof(ListPicker), new PropertyMetadata(5));

        public int ItemCountThreshold
        {
            get { return (int)GetValue(ItemCountThresholdProperty); }
            set { SetValue(ItemCountThresholdProperty, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListPickerItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListPickerItem();
        }
    }

    public class ListPickerItem : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// A tap on the item picks it.
        /// </summary>
        protected override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            var picker = this.Parent as ListPicker;
            if (picker != null)
            {
                picker.SelectedItem = picker.ItemFromContainer(this);
            }
        }
    }
}
