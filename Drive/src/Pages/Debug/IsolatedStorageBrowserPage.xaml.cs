/*
 * Lets the user browse the application's isolated storage, one folder at a time, as a list with
 * folders first and then files. The folder being shown is kept in `path`. ListFolderContent
 * queries the store with a wildcard filter, then rebuilds the list, detaching the tap and hold
 * handlers of the old items before adding new ones. Tapping a folder opens it unless it is empty,
 * and the back key climbs one level until the root is reached. Tapping a file stores its full path
 * in PhoneApplicationService state and navigates to the edit page. Holding a file opens a context
 * menu whose delete item removes the file and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Drive.Controls;
using Drive.Controls.Toolkit;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Shell;

namespace Drive.Pages.Debug
{
    public partial class IsolatedStorageBrowserPage : ApplicationPage
    {
        /// <summary>
        /// Relative path of the folder on screen, with backslash separators and no leading or
        /// trailing one; the empty string means the store root. The handlers build each full path
        /// by joining this value and an item title with a backslash.
        /// </summary>
        private string path = "";

        /// <summary>
        /// List entry for a subfolder. Its constructor reads the static style and icon, so those
        /// must be loaded before any instance is created.
        /// </summary>
        private class FolderItem : ListItem
        {
            public FolderItem()
            {
                Style = listItemStyle;
                SubTitle = FOLDER_SUBTITLE;
                ImageSource = folderItemIcon;
            }
        }

        private class FileItem : ListItem
        {
            public FileItem()
            {
                Style = listItemStyle;
                SubTitle = FILE_SUBTITLE;
                ImageSource = fileItemIcon;
            }
        }

        /// <summary>
        /// The subtitle text tells the two item kinds apart in the list.
        /// </summary>
        private const string FOLDER_SUBTITLE = "folder";
        private const string FILE_SUBTITLE = "file";

        /// <summary>
        /// Shared by every item instance; the page constructor assigns them each time a page is
        /// created.
        /// </summary>
        private static Style listItemStyle;
        private static BitmapImage folderItemIcon;
        private static BitmapImage fileItemIcon; 

        public IsolatedStorageBrowserPage()
        {
            InitializeComponent();

            // These must be loaded before ListFolderContent runs, because the FolderItem and
            // FileItem constructors read them.
            listItemStyle = AppResources.Get<Style>("ListItemStyle");
            folderItemIcon = FwUtils.GetBitmapImage("ListIcons/folder.png");
            fileItemIcon = FwUtils.GetBitmapImage("ListIcons/document.png");

            // Starts at the root, because the parameter defaults to the empty string.
            ListFolderContent();
        }

        /// <summary>
        /// Inside a subfolder, the back key cancels leaving the page and moves one level up
        /// instead. At the root the event is not cancelled, so normal back navigation happens.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            if (path != "")
            {
                e.Cancel = true;
                ListFolderContent(GetPreviousFolderPath(path));
            }
        }
        
        /// <summary>
        /// Drops the last backslash segment: "a\\b\\c" gives "a\\b", and "a", which has no
        /// separator, gives "", the root.
        /// </summary>
        private string GetPreviousFolderPath(string currentFolderPath)
        {
            var lastSlashPos = currentFolderPath.LastIndexOf('\\');

            var previousFolderPath = lastSlashPos != -1
                ? currentFolderPath.Substring(0, lastSlashPos)
                : "";

            return previousFolderPath;
        }

        /// <summary>
        /// Counts the folder as empty when the query for its direct children returns no directories
        /// and no files; for "logs" the filter is "logs\\*".
        /// </summary>
        private bool IsFolderEmpty(string targetFolder)
        {
            var filter = targetFolder + "\\*";

            string[] folders, files;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                folders = storage.GetDirectoryNames(filter);
                files = storage.GetFileNames(filter);
            }

            return folders.Length <= 0 && files.Length <= 0;
        }

        /// <summary>
        /// Records the new current folder and shows it before listing. At the root no separator is
        /// added, so the filter is "*"; for "a\\b" it is "a\\b\\*". The storage calls return bare
        /// names, which become item titles.
        /// </summary>
        private void ListFolderContent(string folderPath = "")
        {
            path = folderPath;
            FilePath.Text = path;

            var separator = folderPath != "" ? "\\" : "";
            var filter = folderPath + separator + '*';

            string[] folders, files;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                folders = storage.GetDirectoryNames(filter);
                files = storage.GetFileNames(filter);
            }
            
            ShowContent(folders, files);
        }

        /// <summary>
        /// Clearing comes first so that the old items do not remain next to the new ones. Folders
        /// are added before files, each in the order storage returned them.
        /// </summary>
        private void ShowContent(string[] folderNames, string[] fileNames)
        {
            ClearScreen();
            ShowFolders(folderNames);
            ShowFiles(fileNames);
        }

        private void ShowFolders(string[] folderNames)
        {
            foreach (var name in folderNames)
            {
                var folderItem = new FolderItem { Title = name };
                folderItem.Tap += OnFolderItemTapped;
                folderItem.Hold += OnFolderHeld;

                FileList.Children.Add(folderItem);
            }
        }

        private void ShowFiles(string[] fileNames)
        {
            foreach (var name in fileNames)
            {
                var fileItem = new FileItem { Title = name };
                fileItem.Tap += OnFileItemTapped;
                fileItem.Hold += OnFileHeld;

                FileList.Children.Add(fileItem);
            }
        }

        /// <summary>
        /// The Where queries are lazy, so the unsubscribe calls must enumerate them before Clear
        /// empties the collection. Filtering by type selects which pair of handlers is removed from
        /// each item.
        /// </summary>
        private void ClearScreen()
        {
            var children = FileList.Children;

            var foundFolders = children
                .Where(element => element is FolderItem);
            var foundFiles = children
                .Where(element => element is FileItem);

            UnsubscribeFolders(foundFolders);
            UnsubscribeFiles(foundFiles);

            FileList.Children.Clear();
        }

        private void UnsubscribeFolders(IEnumerable<UIElement> folderItems)
        {
            if (folderItems.Count() > 0)
            {
                foreach (var item in folderItems)
                {
                    item.Tap -= OnFolderItemTapped;
                    item.Hold -= OnFolderHeld;
                }
            }
        }

        private void UnsubscribeFiles(IEnumerable<UIElement> fileItems)
        {
            if (fileItems.Count() > 0)
            {
                foreach (var item in fileItems)
                {
                    item.Tap -= OnFileItemTapped;
                    item.Hold -= OnFileHeld;
                }
            }
        }

        /// <summary>
        /// Opens the folder only if it has contents. An empty folder produces a message, and the
        /// current view stays as it is.
        /// </summary>
        private void OnFolderItemTapped(object sender, GestureEventArgs e)
        {
            var title = (sender as ListItem).Title;
            var fullPath = (path != "" ? path + '\\' : "") + title;

            var isEmpty = IsFolderEmpty(fullPath);
            if (isEmpty)
            {
                MessageBox.Show(fullPath + " is empty");
                return;
            }

            ListFolderContent(fullPath);
        }

        /// <summary>
        /// Passes the file's full path to the edit page through the application-wide state
        /// dictionary. The edit page constructor reads the path back under the same key.
        /// </summary>
        private void OnFileItemTapped(object sender, GestureEventArgs e)
        {
            var title = (sender as ListItem).Title;

            var fullPath = (path != "" ? path + '\\' : "") + title;

            var state = PhoneApplicationService.Current.State;
            state["IsoStorage.EditFile"] = fullPath;

            NavigationHelper.Navigate("/Pages/Debug/IsolatedStorageFileEditPage.xaml");
        }

        private void OnFolderHeld(object sender, GestureEventArgs e)
        {
            e.Handled = true;
            MessageBox.Show("Context menu, with, delete, rename, move, etc..");
        }

        /// <summary>
        /// Builds the context menu on the first hold and reuses it on later holds. The file name is
        /// stored in the menu item's resources so that the click handler can recover it from the
        /// sender.
        /// </summary>
        private void OnFileHeld(object sender, GestureEventArgs e)
        {
            e.Handled = true;

            var fileItem = sender as FileItem;

            if (ContextMenuService.GetContextMenu(fileItem) == null)
            {
                var fileName = fileItem.Title;

                var menu = new ContextMenu();

                var menuItem = new MenuItem();
                menuItem.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                menuItem.Header = "delete";

                menuItem.Resources.Add("fileName", fileName);
                menuItem.Click += OnDeleteItemClicked;

                menu.Items.Add(menuItem);

                ContextMenuService.SetContextMenu(sender as FileItem, menu);
            }
            
            ContextMenuService.GetContextMenu(fileItem).IsOpen = true;
        }

        /// <summary>
        /// After the delete, the list stays in the same folder if anything remains there; otherwise
        /// it moves up one level. For example, deleting the last file in "a\\b" shows "a".
        /// </summary>
        private void OnDeleteItemClicked(object sender, RoutedEventArgs e)
        {
            var titleId = "fileName";
            var fileName = (sender as MenuItem).Resources[titleId] as string;
            var fullPath = (path != "" ? path + '\\' : "") + fileName;
            
            DeleteFile(fullPath);

            if (!IsFolderEmpty(path))
            {
                ListFolderContent(path);
            }
            else
            {
                ListFolderContent(GetPreviousFolderPath(path));
            }
        }

        /// <summary>
        /// Opens a store handle just for this delete, as the other storage calls on this page do.
        /// </summary>
        private void DeleteFile(string fullPath)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.DeleteFile(fullPath);
            }
        }
    }
}
