using System.ComponentModel;



namespace CydeNo.UIProcess.ViewModels {
    /// <summary> Base class for implementing view model. Use it for objects handling data for the UI. This class handles all data binding plumbing. </summary>
    /// <remarks> Derive your view models from this one. Use OnPropertyChanged to notify property updates. </remarks>
    public class ViewModelBase : INotifyPropertyChanged {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Implementation of OnPropertyChanged function. </summary>
        /// <param name="propertyName"> Name of the property. </param>
        protected void OnPropertyChanged(string propertyName) {
            // Does nothing when no one is listening or the name is null or empty. An empty name is
            // never sent, and in Silverlight an empty name would mean that every property changed.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName)) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged implementation
    }
}
