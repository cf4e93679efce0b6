/*
 * Shows and edits a single isolated storage file, whose path the browser page stores in
 * PhoneApplicationService state under "IsoStorage.EditFile". The constructor reads that key,
 * displays the path and loads the file's text into the text box. Save overwrites the file with the
 * text box contents and then pops back, while cancel only pops back.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Shell;

namespace Drive.Pages.Debug
{
    public partial class IsolatedStorageFileEditPage : ApplicationPage
    {
        private string fileName;

        public IsolatedStorageFileEditPage()
        {
            InitializeComponent();

            // The state indexer throws if the key is absent, so the page has to be opened through
            // a file tap on the browser.
            fileName = PhoneApplicationService.Current.State["IsoStorage.EditFile"].ToString();
            FilePath.Text = fileName;

            ReadFile();
        }

        private void ReadFile()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the file does not exist, the text box is left unchanged and no error is
                // raised.
                if (storage.FileExists(fileName))
                {
                    using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, storage))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            FileContent.Text = reader.ReadToEnd();
                        }
                    }
                }
            }
        }
        
        private void SaveFile()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file or creates a new one, so the saved
                // text replaces all of the old content.
                using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, storage))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(FileContent.Text);
                    }
                }
            }
        }
        
        private void OnSaveClick(object sender, EventArgs e)
        {
            SaveFile();
            NavigationHelper.PopBack();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            NavigationHelper.PopBack();
        }
    }
}
