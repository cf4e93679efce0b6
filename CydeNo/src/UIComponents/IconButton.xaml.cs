/*
 * User control for an icon button. It exposes Icon, Text, ButtonCommand and ButtonCommandParameter
 * as dependency properties, and ShowCircleBase and BaseImage as plain properties that report
 * changes through PropertyChanged. Its XAML binds to the control itself through LayoutRoot's data
 * context. When Icon becomes null or empty, the circle base is hidden and the command is dropped,
 * and setting a new icon later restores neither.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace CydeNo.UIComponents
{
    public partial class IconButton : UserControl, INotifyPropertyChanged
    {
        private bool showCircleBase = true;

        private String baseIconDefault = "appbar.basecircle.rest.png";

        public IconButton()
        {
            InitializeComponent();
            // The data context is set on LayoutRoot rather than on the control itself, so bindings
            // that a consumer places on this control still resolve against the consumer's own data
            // context.
            LayoutRoot.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered under the name Icon, matching the Icon wrapper property, and OnIconChanged
        /// runs whenever its value changes.
        /// </summary>
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.Register("Icon", typeof(String), typeof(IconButton),
            new PropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(String), typeof(IconButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(IconButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonCommandParameterProperty =
            DependencyProperty.Register("ButtonCommandParameter", typeof(object), typeof(IconButton),
            new PropertyMetadata(null));

        public Boolean ShowCircleBase
        {
            get
            {
                return showCircleBase;
            }
            set
            {
                this.showCircleBase = value;
                // The event is raised even when the new value equals the old one, so bindings
                // refresh on every assignment.
                this.RaisePropertyChanged("ShowCircleBase");
            }

        }

        public String BaseImage
        {
            get
            {
                return this.baseIconDefault;
            }
            set
            {
                this.baseIconDefault = value;
                this.RaisePropertyChanged("BaseImage");
            }
        }

        public Object ButtonCommandParameter
        {
            get
            {
                return GetValue(ButtonCommandParameterProperty);
            }
            set
            {
                SetValue(ButtonCommandParameterProperty, value);
            }
        }

        public String Text
        {
            get
            {
                return (String)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public String Icon
        {
            get
            {
                return (String)GetValue(IconNameProperty);
            }
            set
            {
                SetValue(IconNameProperty, value);
            }
        }

        public ICommand ButtonCommand
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        private static void OnIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            IconButton iconButton = sender as IconButton;
            if (iconButton != null)
            {
                // Only a null or empty icon is acted on: the circle base is hidden and the command
                // is cleared, so the button no longer invokes anything.
                if (String.IsNullOrEmpty(iconButton.Icon))
                {
                    iconButton.ShowCircleBase = false;
                    iconButton.ButtonCommand = null;
                }
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // Checking for subscribers first avoids a NullReferenceException when nothing is
            // listening.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
