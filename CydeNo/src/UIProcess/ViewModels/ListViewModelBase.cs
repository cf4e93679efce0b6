using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIProcess.Adapters;
using System;
using System.Windows;


namespace CydeNo.UIProcess.ViewModels {
    /// <summary> Abstract base class for list view model shown in the info drawer. </summary>
    /// <remarks> 
    /// This class serve as the abstract base class of view models binded to the
    /// list view component in the info drawer. 
    /// </remarks>
    public abstract class ListViewModelBase : DependencyViewModelBase, IMapListViewModel, IDisposable {
        #region NotifiedPropertyNames

        /// <summary> Is map dimmed property name. </summary>
        public const string IsMapDimmedPropertyName = "IsMapDimmed";

        #endregion NotifiedPropertyNames

        /// <summary> Headers state of the exp component. </summary>
        private ExpCompHeaderControl.HeaderState headerState = ExpCompHeaderControl.HeaderState.Empty;

        /// <summary> Informs whether the map behind the drawer is dimmed. </summary>
        public abstract bool IsMapDimmed { get; }

        /// <summary> A value indicate this drawer panel is expandable. </summary>
        public abstract bool IsExpandable { get; set; }

        /// <summary>
        /// Identifies the <see cref="P:CydeNo.UIProcess.ViewModels.ListViewModelBase.State" />
        /// dependency property. 
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register(
                "State",
                typeof(OpenState),
                typeof(ListViewModelBase),
                new PropertyMetadata(OpenState.Closed, OnStateChanged));

        /// <summary> Gets or sets the state of inner exp component </summary>
        public OpenState State {
            // State is a dependency property, so OnStateChanged runs only when a set actually
            // changes the value.
            get {
                return (OpenState)GetValue(StateProperty);
            }
            set {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the inner component of the view model is opened or not.
        /// </summary>
        public virtual bool IsExpandableComponentOpen {
            get {
                return isExpandableComponentOpen;
            }
            set {
                // Equal values are ignored, so listeners are not notified of a value that did not
                // change.
                if (isExpandableComponentOpen == value)
                    return;

                isExpandableComponentOpen = value;
                OnCurrentPropertyChanged("IsExpandableComponentOpen");
            }
        }

        /// <summary> Gets or sets the inner exp component. </summary>
        public virtual ExpandableComponent ExpandableComponent {
            get;
            set;
        }

        /// <summary> Gets the height of the inner exp component header </summary>
        public double HeaderHeight {
            get {
                // Zero until an ExpandableComponent is assigned.
                if (this.ExpandableComponent != null)
                    return this.ExpandableComponent.HeaderHeight;
                return 0;
            }
        }

        /// <summary> Gets or sets the header text. /// </summary>
        /// <remarks> The value for this property is set in the constructor of the derived view models. </remarks>
        public string HeaderText {
            get {
                return headerText;
            }
            set {
                // Only an equal non-null current value is skipped. While the field is null, every
                // set notifies, even a set to null.
                if (headerText != null && headerText.Equals(value))
                    return;

                headerText = value;
                OnCurrentPropertyChanged("HeaderText");
            }
        }

        public string HeaderSubText {
            get {
                return headerSubText;
            }
            set {
                if (headerSubText != null && headerSubText.Equals(value))
                    return;

                headerSubText = value;
                OnCurrentPropertyChanged("HeaderSubText");
            }
        }

        private string headerText;
        private string headerSubText;
        private string statusText;
        private bool isExpandableComponentOpen;

        /// <summary> Gets or sets the headers state of the exp component. /// </summary>
        public virtual ExpCompHeaderControl.HeaderState HeaderState {
            get {
                return headerState;
            }
            set {
                if (headerState == value)
                    return;

                headerState = value;
                OnCurrentPropertyChanged("HeaderState");
                // ErrorStateVisibility is derived from HeaderState, so it must be re-notified on
                // every header state change.
                OnPropertyChanged("ErrorStateVisibility");
            }
        }

        public Visibility ErrorStateVisibility {
            get {
                // Only the Error header state shows the error view. Every other state collapses
                // it.
                if (HeaderState == ExpCompHeaderControl.HeaderState.Error) {
                    return Visibility.Visible;
                } else {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary> Gets or sets the status text to be displayed in the exp-component header. </summary>
        public string StatusText {
            get {
                return statusText;
            }
            protected set {
                if (statusText != null && statusText.Equals(value))
                    return;

                statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        /// <summary> Gets the text to be shown in the title bar. </summary>
        /// <remarks> The value is loaded during the constructor call of the derived classes. </remarks>
        public virtual string TitleText {
            get {
                // Empty by default. Derived view models override this to supply their own title.
                return string.Empty;
            }
        }

        /// <summary> Gets the text to be shown when no entry to display. </summary>
        public virtual string NoResultsText {
            get {
                return string.Empty;
            }
        }

        /// <summary> Implementation of IDisposable Interface. </summary>
        public virtual void Dispose() {
        }

        /// <summary> Hook for the overriding method that is executed when the state is changed./// </summary>
        protected virtual void OnOpenStateChanged(OpenState newState, OpenState oldState) {
        }

        /// <summary> Handles the OpenState DependencyProperty value change </summary>
        /// <param name="s"> Sender object from the OpenState change event. </param>
        /// <param name="args"> The value to be handled. </param>
        private static void OnStateChanged(DependencyObject s, DependencyPropertyChangedEventArgs args) {
            // The cast holds because the property is registered with ListViewModelBase as its
            // owner type.
            ListViewModelBase sender = (ListViewModelBase)s;
            // Passes the new value first, then the old value, to the virtual hook.
            sender.OnOpenStateChanged((OpenState)args.NewValue, (OpenState)args.OldValue);
        }
    }
}
