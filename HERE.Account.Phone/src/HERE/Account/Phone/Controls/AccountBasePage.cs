using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using HERE.Account.ViewModels;
using Microsoft.Phone.Controls;

namespace HERE.Account.Phone.Controls
{
    /// <summary>
    /// All page classes are inherited from the abstract class, 
    /// even when these page classes do not show ViewModels in order to utilize Phone signin pages. 
    /// </summary>
    public abstract class AccountBasePage : PhoneApplicationPage
    {       
        private AccountViewModel _viewModel;        

        /// <summary>
        /// Each page class will override this abstract method to create a corresponding ViewModel class.
        /// The ViewModel will be assigned to the Page view if not null.
        /// </summary>        
        protected abstract AccountViewModel CreateViewModel();

        protected AccountViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            private set
            {
                _viewModel = value;

                // A null assignment leaves the old DataContext in place, so bindings keep pointing
                // at a disposed view model until a new one is set.
                if (_viewModel != null)
                {
                    DataContext = _viewModel;
                }
            }
        }
        
        /// <summary>
        /// AccountBasePage constructor;
        /// the ViewModel is created again within the OnNavigatedTo method if it is missing.
        /// </summary>
        protected AccountBasePage()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Flow direction is set before the design-tool check, so the designer also mirrors for
            // right-to-left cultures.
            FlowDirection = GetFlowDirection();
            
            // The designer has no runtime services, so no view model is created there; pages must
            // tolerate a null ViewModel.
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }
            
            ViewModel = CreateViewModel();
        }

        /// <summary>
        /// Inherits from the PhoneApplicationPage OnNavigatedTo method;
        /// when a user navigates to a page from the other page; or reloads the page in the background.
        /// </summary>        
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // OnUnloaded disposes and clears the view model, so returning to a page that stayed in
            // the back stack rebuilds it here.
            if (ViewModel == null)
            {                
                ViewModel = CreateViewModel();
                if (ViewModel == null)
                {
                    return;
                }
            }                        

            // A fresh navigator is attached on every visit because the NavigationService is only
            // available once the page is navigated to.
            ViewModel.Navigator = new AccountNavigator(NavigationService);
            // This subscribes again on every navigation and is never removed, so a view model kept
            // across visits raises OnStateChanged once per visit.
            ViewModel.StateChanged += OnStateChanged;
          
            // Only Back, Forward and Refresh restore saved state; a new navigation starts from a
            // clean view model.
            if (e.NavigationMode != NavigationMode.New)
            {
                ViewModel.Resume(State);
            }
        }

        /// <summary>
        /// Inherits from the PhoneApplicationPage OnNavigatedFrom method;
        /// when a user navigates from a page to a link or to another page within the app; or closes the app.
        /// </summary>        
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {            
            if (ViewModel != null)
            {
                // State is saved before the base call so it is in the page's State dictionary
                // before the page leaves.
                ViewModel.Suspend(State);
            }

            base.OnNavigatedFrom(e);
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;                
            }
        }

        /// <summary>
        /// The event occurs when the properties of a ViewModel has changed that affects the view.
        /// </summary>        
        /// <param name="sender"></param>
        /// <param name="state"></param>
        private void OnStateChanged(object sender, AccountViewModel.PageState state)
        {
            // The PageState enum names must match visual state names in the page XAML; an
            // unmatched name makes GoToState do nothing and return false.
            VisualStateManager.GoToState(this, state.ToString(), false);
        }
       
        /// <summary>
        /// Get language or culture specific info from the current settings for the given page.
        /// </summary>        
        private FlowDirection GetFlowDirection()
        {
            // Only these three culture names switch to right-to-left; any other culture, including
            // other Arabic regions, stays left-to-right.
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            return (culture == "ar-SA" || culture == "fa-IR" || culture == "he-IL") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// If the ViewModel is not properly disposed;
        /// force garbage collection to collect the ViewModel and call finalizer from the ViewModel;
        /// break into the debugger if the object has not been garbage-collected.
        /// Check the garbage collection status whenever the app has a memory leak issue.
        /// </summary>   
        [Conditional("DEBUG")]
        private async void VerifyGarbageCollection()
        {
            // A weak reference lets the check see whether the view model survives a collection
            // without keeping it alive itself.
            var vmWeakRef = new WeakReference(_viewModel);
            
            if (DataContext == _viewModel)
            {
                DataContext = null;
            }
            _viewModel = null;
            
            // The 5000 ms delay gives pending bindings and handlers time to release the view model
            // before collecting.
            const int millisecondsDelay = 5000;
            await Task.Delay(millisecondsDelay);

            GC.Collect();
            
            if (vmWeakRef.IsAlive)
            {
                Debugger.Break();
            }
        }               
    }
}
