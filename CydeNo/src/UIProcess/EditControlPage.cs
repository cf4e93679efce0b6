using System;
using System.Windows;
using Microsoft.Phone.Controls;
using CydeNo.Navigation;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Represents a page which allows the user to edit single item from user collection.
    /// </summary>
    /// <seealso cref="CydeNo.UIProcess.AppBasePage" />
    public abstract partial class EditControlPage
    {
        /// <summary>
        /// Identifies the <see cref="EditControlPage.PageTitle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PageTitleProperty = DependencyProperty.Register("PageTitle",
            typeof(string), typeof(EditControlPage), null);

        /// <summary>
        /// Identifies the <see cref="EditControlPage.AppBar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AppBarProperty = DependencyProperty.Register("AppBar",
            typeof(FrameworkElement), typeof(EditControlPage), null);

        /// <summary>
        /// Identifies the <see cref="EditControlPage.IsAddingItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAddingItemProperty = DependencyProperty.Register(
            "IsAddingItem", typeof(bool), typeof(EditControlPage), new PropertyMetadata(false));

        /// <summary>
        /// Set once the page has loaded, after which restoring from tombstone can reapply the edit
        /// box state immediately.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditControlPage"/> class.
        /// </summary>
        protected EditControlPage()
        {
            InitializeComponent();
            // The page binds to itself so the title and app bar in the layout read its dependency
            // properties.
            EditControlPageLayoutRoot.DataContext = this;
            Loaded += OnLoaded;

            EditControl.TextChangeFinished += OnTextChangeFinished;
            // Calls the abstract title method from the base constructor, so overrides run before
            // the derived constructor body and must not rely on its fields.
            this.PageTitle = GetTitle();

            ((NavigationTransition)TransitionService.GetNavigationInTransition(this)).EndTransition += OnEnterTransitionEnd;
        }

        /// <summary>
        /// Gets or sets the title of the inner edit page.
        /// </summary>
        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the user applications bar.
        /// </summary>
        public FrameworkElement AppBar
        {
            get { return (FrameworkElement)GetValue(AppBarProperty); }
            set { SetValue(AppBarProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether a new item is being added (current mode is adding mode).
        /// </summary>
        public bool IsAddingItem
        {
            get { return (bool)GetValue(IsAddingItemProperty); }
            protected set { SetValue(IsAddingItemProperty, value); }
        }

        /// <summary>
        /// Stores the edit box state into the EditControlPageNavigationMessage and retrieves the state message.
        /// </summary>
        /// <returns>
        /// Returns the state message.
        /// </returns>
        protected override NavigationMessage GetStateMessage()
        {
            // The edit text and selection are copied into the message so they survive tombstoning.
            var message = this.NavigationMessage as EditControlPageNavigationMessage;
            if (message != null)
            {
                message.InputText = this.EditControl.EditBox.Text;
                message.SelectionStart = this.EditControl.EditBox.SelectionStart;
                message.SelectionLength = this.EditControl.EditBox.SelectionLength;
            }

            return base.GetStateMessage();
        }

        /// <summary>
        /// Restores the page from relaunch.
        /// </summary>
        protected override void RestoreTombstone()
        {
            base.RestoreTombstone();
            // Before the page loads, the end of the enter transition applies the restored state
            // instead.
            if (isLoaded)
            {
                this.HandleEditControl();
            }
        }

        /// <summary>
        /// Keeps the state; nothing is cleared.
        /// </summary>
        protected override void ClearState()
        {
        }

        /// <summary>
        /// Sets the correct values for the edit control.
        /// </summary>
        protected virtual void HandleEditControl()
        {
            var message = this.NavigationMessage as EditControlPageNavigationMessage;
            // With no saved text the box just gets focus; with saved text the focus is not forced
            // and the text and selection are restored.
            var shouldFocus = message == null || message.InputText == null;

            this.EditControl.FocusTextBox(shouldFocus);
            if (shouldFocus)
            {
                return;
            }

            this.IsAddingItem = message.IsAddingItem;
            this.EditControl.EditBox.Text = message.InputText;

            // A zero-length selection keeps the caret where setting the text left it.
            if (message.SelectionLength <= 0)
            {
                return;
            }

            this.EditControl.EditBox.SelectionStart = message.SelectionStart;
            this.EditControl.EditBox.SelectionLength = message.SelectionLength;
        }

        /// <summary>
        /// Gets the title of the page.
        /// </summary>
        protected abstract string GetPageTitle();

        /// <summary>
        /// Provides handling for finished input.
        /// </summary>
        /// <param name="value">
        /// The input value.
        /// </param>
        protected abstract void HandleInputFinished(string value);

        /// <summary>
        /// Send user back.
        /// </summary>
        protected void GoBack()
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Provides handling for save button click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // Moving focus to the page first takes focus from the text box before the text is
            // read.
            this.Focus();
            this.HandleInputFinished(this.EditControl.EditBox.Text);
        }

        /// <summary>
        /// Provides handling for cancel button click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            this.Focus();
            this.GoBack();
        }

        /// <summary>
        /// Provides handling for text change finished event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnTextChangeFinished(object sender, string e)
        {
            this.HandleInputFinished(e);
        }

        private string GetTitle()
        {
            return this.GetPageTitle();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;
        }

        private void OnEnterTransitionEnd(object sender, RoutedEventArgs e)
        {
            ((NavigationTransition)TransitionService.GetNavigationInTransition(this)).EndTransition -= OnEnterTransitionEnd;

            this.HandleEditControl();
        }
    }
}
