using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Common.Assets.i18n;
using Drive.Controls.Interfaces;
using Drive.Controls.Toolkit;

namespace Drive.Controls
{
    /// <summary>
    /// One commute in the commute list: its title and subtitle, a marker when it starts from the
    /// current position, and a context menu to edit or delete it.
    /// </summary>
    public class CommuteListBoxItem : Button, ICommuteListBoxItem
    {
        private readonly TextBlock titleText = new TextBlock();
        private readonly TextBlock subtitleText = new TextBlock();
        private readonly TextBlock currentPositionMarker = new TextBlock();

        public event EventHandler<RoutedEventArgs> EditClick;
        public event EventHandler<RoutedEventArgs> DeleteClick;
        public event EventHandler<RoutedEventArgs> MenuOpened;

        public CommuteListBoxItem()
        {
            var panel = new StackPanel();
            panel.Children.Add(titleText);
            panel.Children.Add(subtitleText);
            panel.Children.Add(currentPositionMarker);
            Content = panel;

            var edit = new MenuItem { Header = StringResources.WP_Drive_MyCommute_ContextMenu_Edit };
            edit.Click += (s, e) => Raise(EditClick, e);
            var delete = new MenuItem { Header = StringResources.wp7_drive_Longpress_Delete };
            delete.Click += (s, e) => Raise(DeleteClick, e);
            var menu = new ContextMenu();
            menu.Items.Add(edit);
            menu.Items.Add(delete);
            menu.Opened += (s, e) => Raise(MenuOpened, e);
            ContextMenuService.SetContextMenu(this, menu);
        }

        public uint CommuteId { get; set; }

        public string CommuteTitle
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public string CommuteSubtitle
        {
            get { return subtitleText.Text; }
            set { subtitleText.Text = value; }
        }

        public Visibility StartsFromCurrentPositionVisibility
        {
            get { return currentPositionMarker.Visibility; }
            set { currentPositionMarker.Visibility = value; }
        }

        private void Raise(EventHandler<RoutedEventArgs> handler, RoutedEventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }
    }
}
