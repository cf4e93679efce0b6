using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CydeNo.UIComponents
{
    /// <summary>
    /// User control that allows displaying and editing a string.
    /// </summary>
    public partial class EditControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency property that holds the value of the edited string.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register("InputText", typeof(string), typeof(EditControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Event that will be fired when the text has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event that will be fired when the user finishes editing the string (e.g. by hitting enter in an on-screen keyboard).
        /// </summary>
        public event EventHandler<string> TextChangeFinished;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditControl"/> class.
        /// </summary>
        public EditControl()
        {
            this.InitializeComponent();
            // The data context is set on LayoutRoot, so the inner bindings resolve against this
            // control without taking over its own DataContext.
            this.LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// Gets or sets the text to be displayed and edited.
        /// </summary>
        public string InputText
        {
            get
            {
                return (string)this.GetValue(InputTextProperty);
            }

            set
            {
                this.SetValue(InputTextProperty, value);
            }
        }

        /// <summary>
        /// Gets the text to be displayed of the currently entered characters and the max number of characters.
        /// </summary>
        public string CharactersCountText
        {
            get
            {
                // Reads EditBox.Text directly. InputText follows it only when the two-way binding
                // updates, which for a TextBox is on losing focus. For example, 12 characters with
                // a limit of 40 shows "12/40"; with no limit it shows "12/0".
                return string.Format("{0}/{1}", string.IsNullOrEmpty(this.EditBox.Text) ? 0 : this.EditBox.Text.Length, this.MaxCharacterCount.HasValue ? MaxCharacterCount : 0); 
            }
        }

        /// <summary>
        /// The maximum number of characters the user can enter.
        /// </summary>
        private int? maxCharacterCount;

        /// <summary>
        /// Gets or sets the maximum number of characters the user can enter.
        /// </summary>
        public int? MaxCharacterCount
        {
            get
            {
                return this.maxCharacterCount;
            }

            set
            {
                // Assigning the current value changes neither the box nor the counter.
                if (value == this.maxCharacterCount)
                {
                    return;
                }

                this.maxCharacterCount = value;
                // Null maps to MaxLength 0, which for a TextBox means no length limit.
                this.EditBox.MaxLength = value.HasValue ? value.Value : 0;
                this.UpdateCharactersCountUi();
            }
        }

        /// <summary>
        /// Gets the visibility of the char counter - this is shown only when the number of currently entered characters
        /// is getting close to the maximum limit.
        /// </summary>
        public Visibility CharactersCountTextVisibility
        {
            get
            {
                // Shown from 70% of the limit. With a limit of 40, the counter appears at 28
                // characters. With a limit of 0, it is always visible.
                if (MaxCharacterCount.HasValue
                    && EditBox.Text.Length >= GettingCloseToTheLimitFactor * MaxCharacterCount)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets focus to the text box.
        /// </summary>
        /// <param name="selectAll">True to select all text after focusing in the text box. False otherwise.</param>
        public void FocusTextBox(bool selectAll = true)
        {
            // The box is enabled before Focus is called, because a disabled TextBox cannot take
            // focus.
            this.EditBox.IsEnabled = true;
            this.EditBox.Focus();

            var textLength = this.EditBox.Text.Length;

            // Empty text, or a false selectAll, places the caret at the end instead.
            if (selectAll && textLength > 0)
            {
                this.EditBox.SelectAll();
            }
            else
            {
                this.EditBox.SelectionStart = textLength;
            }
        }

        /// <summary>
        /// Keycode of the Enter key on the soft keyboard.
        /// </summary>
        private const int PlattformKeyEnter = 10;

        /// <summary>
        /// Factor that determines how close in percent of the max allowed character count the entered string
        /// needs to be in order to display the char counter - e.g. if set to 0.7, the char count indicator will
        /// appear when more than 70% of the maximum allowed number of chars have been entered.
        /// </summary>
        private const double GettingCloseToTheLimitFactor = 0.7;

        /// <summary>
        /// Called when the key in the text box is released - triggers <see cref="TextChangeFinished"/> when the Enter
        /// key has been pressed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Arguments that contain info about which key was pressed.</param>
        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            // With no TextChangeFinished subscriber, the handler returns before marking the key as
            // handled, so the key event continues to route.
            if (textBox == null || this.TextChangeFinished == null)
            {
                return;
            }

            // The soft keyboard's Enter can arrive as Key.Unknown with platform key code 10.
            if (e.Key == Key.Enter || ((e.Key == Key.Unknown && e.PlatformKeyCode == PlattformKeyEnter)))
            {
                this.TextChangeFinished(this, this.EditBox.Text);
            }

            // Every key release is marked handled while a subscriber exists, not only Enter.
            e.Handled = true;
        }

        /// <summary>
        /// Updates the UI so that the currently entered number of characters is re-displayed.
        /// </summary>
        private void UpdateCharactersCountUi()
        {
            this.OnPropertyChanged("CharactersCountTextVisibility");
            this.OnPropertyChanged("CharactersCountText");
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called when the text in the text box has changed - updates the UI and notifies about changes of <see cref="InputText"/>.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Additional event info.</param>
        private void OnTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateCharactersCountUi();
            // InputText is announced here as well, because typing changes EditBox.Text before the
            // binding pushes it to InputText.
            this.OnPropertyChanged("InputText");
        }
    }
}
