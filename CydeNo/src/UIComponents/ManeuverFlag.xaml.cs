/*
 * User control that shows a maneuver icon over a fixed flag base image. It sets itself as its
 * DataContext, so bindings resolve against its own ManeuverIconPath and FlagBase. Setting the icon
 * path raises PropertyChanged so those bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents.InfoBubble.Data;

namespace CydeNo.UIComponents
{
    public partial class ManeuverFlag : UserControl, INotifyPropertyChanged
    {

        private string maneuverIconPath;
        public string ManeuverIconPath
        {
            get { return maneuverIconPath; }
            set
            {
                maneuverIconPath = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("ManeuverIconPath");
            }
        }

        public string FlagBase{
            get{ return "/CydeNo;component/Images/Routing/maneuver_map.png";}
        }

        /// <summary>
        /// The empty delegate keeps the event non-null, so it is raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        
        public ManeuverFlag()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        
        public ManeuverFlag(string maneuverIconPath)
        {
            InitializeComponent();
            this.ManeuverIconPath = maneuverIconPath;
            this.DataContext = this;
        }


        protected void OnPropertyChanged(string propertyName)
        {
            // Null or empty property names are dropped instead of being raised.
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
