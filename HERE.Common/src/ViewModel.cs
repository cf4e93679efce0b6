namespace HERE.Common
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Linq.Expressions;
    using System;

    public abstract class ViewModel : Model, INotifyPropertyChanged
    {
        #region RaisePropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies of a property change of this ViewModel. Use this overload if you must provide the 
        /// name of the property that is changing, when invoking this method directly.
        /// If called from within a property, the name of the calling member is used.
        /// Use the RaisePropertyChanged&lt;T&gt;() overload that takes an expression of 
        /// type Func&lt;T&gt; if you want to provide the name of a property as an expression (e.g., 
        /// RaisePropertyChanged( () => this.MyProperty )).
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A field-like event can only be read inside its declaring class, so derived view
            // models must raise PropertyChanged through these methods.
            this.Notify(PropertyChanged, propertyName);
        }
        
        /// <summary>
        /// Naming the property by expression keeps the name checked at compile time, e.g. () =&gt;
        /// this.Title.
        /// </summary>
        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            this.Notify(PropertyChanged, property);
        }

        #endregion RaisePropertyChanged
    }
}
