/*
 * Base for view models that raise PropertyChanged with the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CydeNo.OneWorld
{
    internal class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null call; empty names are never raised.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null && !string.IsNullOrEmpty(propertyName))
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
