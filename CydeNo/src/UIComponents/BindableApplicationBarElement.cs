namespace CydeNo.UIComponents
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Phone.Shell;
    using CydeNo;

    /// <summary>
    /// Base class for bindable ApplicationBar elements.
    /// </summary>
    /// <typeparam name="T">The type of <see cref="IApplicationBarMenuItem"/> that should be bindable.</typeparam>
    public class BindableApplicationBarElement<T> : FrameworkElement
        where T : IApplicationBarMenuItem
    {
        /// <summary>
        /// The attached command property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(T), null);

        /// <summary>
        /// The attached command parameter property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(T), null);

        /// <summary>
        /// Attached Command Parameter Property
        /// </summary>
        public static readonly DependencyProperty CommandParameterValueProperty =
            DependencyProperty.RegisterAttached("CommandParameterValue", typeof(object), typeof(T), null);

        /// <summary>
        /// The attached text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(T),
                new PropertyMetadata(OnTextChanged));

        /// <summary>
        /// The attached enabled property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(T),
                new PropertyMetadata(true, OnEnabledChanged));

        /// <summary>
        /// The attached visibility property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(
                "IsVisible",
                typeof(bool),
                typeof(BindableApplicationBarElement<T>),
                new PropertyMetadata(true, OnIsVisibleChanged));

        private EventHandler isVisibleChanged;
        private T element;
        private EventHandler click;
        
        /// <summary>
        /// Event that is triggered when the visibility has changed.
        /// </summary>
        public event EventHandler IsVisibleChanged
        {
            add
            {
                this.isVisibleChanged += value;
            }

            remove
            {
                this.isVisibleChanged -= value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bindable application bar element should be visible or not.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)this.GetValue(IsVisibleProperty);
            }

            set
            {
                this.SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Called when the visibility was changed.
        /// </summary>
        /// <param name="sender">The sender of the visibility changed event.</param>
        /// <param name="args">The event arguments for the visibility changed event.</param>
        private static void OnIsVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // IsVisible is the only property registered with this class as owner. The others are
            // attached properties registered with T as owner.
            BindableApplicationBarElement<T> element = sender as BindableApplicationBarElement<T>;
            if (element == null)
            {
                return;
            }

            // Visibility follows IsVisible, so a hidden element also drops out of layout.
            element.Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;

            if (element.isVisibleChanged != null)
            {
                // Subscribers receive the wrapped element as sender, not this wrapper, so they can
                // add or remove that exact item on an application bar.
                element.isVisibleChanged(element.Element, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Event that is triggered when the application bar element is clicked.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                this.click += value;
            }

            remove
            {
                this.click -= value;
            }
        }

        /// <summary>
        /// Gets or sets a command that will be executed when the element is clicked.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)this.GetValue(CommandProperty);
            }

            set
            {
                this.SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the parameter of the command.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return this.GetValue(CommandParameterProperty);
            }

            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Passed to the command only when CommandParameter is null. It may itself be null.
        /// </summary>
        public object CommandParameterValue
        {
            get
            {
                return this.GetValue(CommandParameterValueProperty);
            }

            set
            {
                this.SetValue(CommandParameterValueProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the bindable application bar icon button should be enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return (bool)this.GetValue(IsEnabledProperty);
            }

            set
            {
                this.SetValue(IsEnabledProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the text to be showed with the bindable application bar icon button.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }        

        /// <summary>
        ///  Gets or sets the application bar element.
        /// </summary>
        public T Element
        {
            get
            {
                return this.element;
            }

            set
            {
                // Unhook from the previous element so it no longer triggers this wrapper's command
                // or Click.
                if (this.element != null)
                {
                    this.element.Click -= this.ApplicationBarIconButtonClick;
                }

                this.element = value;

                if (this.element != null)
                {
                    // Removing before adding keeps at most one subscription, even when the same
                    // element is assigned again.
                    this.element.Click -= this.ApplicationBarIconButtonClick;
                    this.element.Click += this.ApplicationBarIconButtonClick;
                }
            }
        }

        /// <summary>
        /// Called when the enabled state was changed.
        /// </summary>
        /// <param name="sender">The sender of the enabled state changed event.</param>
        /// <param name="e">The event arguments for the enabled state changed event.</param>
        private static void OnEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The values are compared as object references, not by value.
            if (e.NewValue != e.OldValue)
            {
                var bindableElement = sender as BindableApplicationBarElement<T>;
                if (bindableElement != null)
                {
                    T element = bindableElement.Element;
                    // Element must already be set. Both derived constructors assign it before any
                    // property from markup or binding is applied.
                    element.IsEnabled = (bool)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Called when the text was changed.
        /// </summary>
        /// <param name="sender">The sender of the text changed event.</param>
        /// <param name="e">The event arguments for the text changed event.</param>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The values are compared as object references, not by value.
            if (e.NewValue != e.OldValue)
            {
                var bindableElement = sender as BindableApplicationBarElement<T>;
                if (bindableElement != null)
                {
                    T element = bindableElement.Element;
                    // A null value is shown as empty text.
                    element.Text = Convert.ToString(e.NewValue);
                }
            }
        } 

        /// <summary>
        /// Called when an ApplicationBarIconButton event was triggered.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments for the event.</param>
        private void ApplicationBarIconButtonClick(object sender, EventArgs e)
        {
            // Precedence: Command with CommandParameter, then Command with CommandParameterValue,
            // then Click. For example, when Command is set and both parameters are null, Command
            // runs with null. Click handlers run only when Command is null.
            if (this.Command != null && this.CommandParameter != null)
            {
                this.Command.Execute(this.CommandParameter);
            }


            else if (this.Command != null)
            {
                this.Command.Execute(this.CommandParameterValue);
            }
            else if (this.click != null)
            {
                // The sender passed on is the wrapped element that raised the click.
                this.click(sender, e);
            }
        }
    }
}
