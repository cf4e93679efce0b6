/*
 * Lets the favorite-rename flow read and set the name box, hear its text changes, install an
 * application bar and hide the soft keyboard, all through IRenameFavoritePage.
 */
using System.Windows;
using System.Windows.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Drive.Pages
{
	public partial class RenameFavoritePage : ApplicationPage, IRenameFavoritePage, IPage
	{
        public event TextChangedEventHandler NameTextChanged
        {
            add { NameTextBox.TextChanged += value; }
            remove { NameTextBox.TextChanged -= value; }
        }

        public string NameText
        {
            get { return NameTextBox.Text; }
            set { NameTextBox.Text = value; }
        }

		public RenameFavoritePage()
		{
			InitializeComponent();
        }

	    public void Setup(ApplicationBar applicationBar)
        {
            this.ApplicationBar = applicationBar;
            // Focusing and then selecting all means the first keystroke replaces the old name.
            NameTextBox.Focus();
            NameTextBox.SelectAll();
	    }

        public void CloseSoftwareKeyboard()
        {
            // Lets the back key dismiss the soft keyboard while the landmark name is edited.
            NameTextBox.IsEnabled = false;
            // Disabling takes focus off the box, which hides the keyboard, and re-enabling leaves
            // it editable but unfocused.
            NameTextBox.IsEnabled = true;
        }
    }
}
