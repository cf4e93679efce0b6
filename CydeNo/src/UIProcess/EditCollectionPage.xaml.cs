/*
 * Lets the user name a new collection or rename an existing one. On navigation an
 * EditCollectionNavigationMessage seeds the text box and the adding mode, and IsSavingEnabled then
 * follows whether the box holds any non-blank text. When input finishes, the trimmed name is
 * looked up among existing collections and, if it matches a different collection, the user must
 * confirm before the collection is added or renamed through ScbeService. The outcome is written
 * back into the same message, which becomes NavigationMessage.Current before the service is asked
 * to go back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Entities;

namespace CydeNo.UIProcess
{
    public partial class EditCollectionPage
    {
        internal const string PageUrl = "/CydeNo;component/UIProcess/EditCollectionPage.xaml";

        /// <summary>
        /// Identifies the <see cref="EditCollectionPage.IsSavingEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSavingEnabledProperty = DependencyProperty.Register("IsSavingEnabled",
            typeof(bool), typeof(EditCollectionPage), new PropertyMetadata(false));

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "OK")]
        public EditCollectionPage()
        {
            this.InitializeComponent();

            // The save and cancel handlers are not defined here; they come from the edit page
            // base, which routes save to HandleInputFinished.
            this.SaveEditButton.Click += OnSaveButtonClicked;
            this.CancelEditButton.Click += OnCancelButtonClicked;
            this.EditControl.PropertyChanged += OnEditControlPropertyChanged;
        }

        /// <summary>
        /// Gets a value indicating whether saving is enabled.
        /// </summary>
        public bool IsSavingEnabled
        {
            get { return (bool)GetValue(IsSavingEnabledProperty); }
            set { SetValue(IsSavingEnabledProperty, value); }
        }

        protected override string PageTombStoneId
        {
            get { return "EditCollectionPage"; }
        }

        protected override string PageUri
        {
            get { return PageUrl; }
        }

        protected override string GetPageTitle()
        {
            return LocalizedResourceStrings.EDITCOLLECTIONNAMEPAGE_TITLE;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The 45-character cap is applied before the message check, so it holds even when no
            // message arrives.
            this.EditControl.MaxCharacterCount = 45;
            var message = this.NavigationMessage as EditCollectionNavigationMessage;
            if (message == null)
            {
                return;
            }

            this.IsAddingItem = message.IsAddingItem;
            // Explicit InputText wins, then the collection's name, then empty; the trailing ??
            // covers a collection whose Name is null.
            this.EditControl.InputText = message.InputText ?? (message.Collection == null
                ? string.Empty
                : message.Collection.Name) ?? string.Empty;
            this.UpdateIsSavingEnabled();

            MapService.Current.MapControl.Visibility = Visibility.Collapsed;
        }

        protected override async void HandleInputFinished(string name)
        {
            var trimmedName = name != null ? name.Trim() : string.Empty;
            name = trimmedName;

            // A blank or whitespace-only name keeps the user on the page with the text box
            // refocused, and nothing is saved.
            if (string.IsNullOrWhiteSpace(name))
            {
                this.EditControl.FocusTextBox(true);
                return;
            }

            var scbeService = ScbeService.Current;
            var arg = await scbeService.GetCollectionByNameAsync(name);
            var existingCollection = arg;

            var message = this.NavigationMessage as EditCollectionNavigationMessage;
            if (existingCollection != null)
            {
                // A match only counts as a clash when it is a different collection, so renaming a
                // collection to its own current name skips the dialog.
                if (message == null || !Equals(message.Collection, existingCollection))
                {
                    var caption = string.Format(LocalizedResourceStrings.DIALOG_COLLECTIONEXISTS_TITLE, existingCollection.Name);
                    var confirmation = MessageBox.Show(LocalizedResourceStrings.DIALOG_COLLECTIONEXISTS_MESSAGE,
                        caption, MessageBoxButton.OKCancel);

                    // OK goes on despite the duplicate name; Cancel returns to editing.
                    if (confirmation == MessageBoxResult.Cancel)
                    {
                        this.EditControl.FocusTextBox(true);
                        return;
                    }
                }
            }

            if (message != null)
            {
                ScbeResultArgs data = null;
                if (this.IsAddingItem)
                {
                    var result = new Collection { Name = name };
                    existingCollection = result;

                    var justStored = existingCollection;
                    data = await scbeService.AddCollectionAsync(justStored, true);

                    // Favorites are migrated only after a successful add, and only when the
                    // message asks for it.
                    if (data != null && data.Failed == false && message.IsFavoriteMigrationRequired)
                    {
                        scbeService.MigrateFavsToCollection(justStored);
                    }
                }
                else if (message.Collection != null)
                {
                    var collection = message.Collection;
                    collection.Name = name;

                    data = await scbeService.RenameCollectionAsync(collection);
                }

                // The message's collection is replaced by the service result. IsFailed is true
                // when there was no result, the result failed, or its Data is not a Collection;
                // for example, a rename that reports success but returns null Data still counts as
                // failed, as does the case where neither branch ran.
                message.Collection = data == null ? null : data.Data as Collection;
                message.IsFailed = data == null || data.Failed || message.Collection == null;
            }

            // With no message, Current is set to null.
            NavigationMessage.Current = message;

            scbeService.CheckIfSyncPossibleAndGoBack();
        }

        private void OnEditControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only InputText changes trigger a recheck of whether saving is allowed.
            if (e.PropertyName == "InputText")
            {
                this.UpdateIsSavingEnabled();
            }
        }

        private void UpdateIsSavingEnabled()
        {
            // Reads the text box itself rather than InputText.
            this.IsSavingEnabled = !string.IsNullOrWhiteSpace(this.EditControl.EditBox.Text);
        }
    }
}
