using System.ComponentModel;
using System.Windows;

namespace CydeNo.UIProcess.ViewModels
{
    /// <summary> Base class of the view models that also hold dependency properties. </summary>
    /// <remarks> OnPropertyChanged notifies on the calling thread, OnCurrentPropertyChanged on the UI thread. </remarks>
    public class DependencyViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Notifies a property update; null or empty names are not sent. </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null && !string.IsNullOrEmpty(propertyName))
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary> Notifies a property update on the UI thread the object belongs to. </summary>
        protected void OnCurrentPropertyChanged(string propertyName)
        {
            if (this.Dispatcher == null || this.Dispatcher.CheckAccess())
            {
                this.OnPropertyChanged(propertyName);
            }
            else
            {
                this.Dispatcher.BeginInvoke(() => this.OnPropertyChanged(propertyName));
            }
        }
    }
}
