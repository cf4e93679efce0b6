using System;
using System.Windows.Input;
using CydeNo.Services;
using CydeNo.OneWorld;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Provides a command (https://msdn.microsoft.com/en-us/library/system.windows.input.icommand%28v=vs.110%29.aspx)
    /// that can be bound in the View of the MVVM pattern to install the place assets.
    /// </summary>
    public class OfflineAssetsInstallerCommand : ICommand
    {
        /// <summary>
        /// Helper object used to make sure only one thread executes the code that accesses 
        /// commonly shared resources at a time.
        /// </summary>
        private readonly object syncRoot = new object();
        
        /// <summary>
        /// The place service assets installer instance used to install place assets.
        /// </summary>
        private PlacesAssetsInstaller installer;
        
        /// <summary>
        /// Delegate representing the method to execute when the command is invoked.
        /// </summary>
        private Action execute;
        
        /// <summary>
        /// Flag indicating whether the command can be executed.
        /// </summary>
        private bool canExecute;

        /// <summary>
        /// Weak listener for the completion of the package assets installation.
        /// </summary>
        private WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs> assetsInstallationCompletedListener;

        /// <summary>
        /// Weak listener for the PlaceService ready event.
        /// </summary>
        private WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs> placeServiceReadyListener;

        /// <summary>
        /// Weak listener for the PlaceService initialization completed event.
        /// </summary>
        private WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs> placeServiceInitializedListener;

        /// <summary>
        /// Creates a new instance of OfflineAssetsInstallerCommand which uses the given method to execute.
        /// </summary>
        /// <param name="execute"></param>
        public OfflineAssetsInstallerCommand(Action execute)
        {
            // A null action is allowed here; Execute then does nothing, even while CanExecute
            // reports true.
            this.execute = execute;

            // The lambda calls through its instance argument and does not capture this, so the
            // delegate stored on the static Ready event holds no reference to the command.
            this.placeServiceReadyListener = new WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs>(this)
            {
                OnEventAction = (instance, source, eventArgs) => instance.OnPlaceServiceReady(source, eventArgs)
            };
            // Subscribing before reading PlaceService.Current means a Ready raised in between is
            // not missed. If both paths fire, the guard in OnPlaceServiceReady lets only the first
            // through.
            PlaceService.Ready += placeServiceReadyListener.OnEvent;
            if(null != PlaceService.Current){
                OnPlaceServiceReady(null, null);
            }
        }

        /// <summary>
        /// Occurs when changes occur that affect whether the method can execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, 
        /// this object can be set to null.</param>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // This stays false until Initialize finds no newer assets package pending, or until
            // the pending installation completes. Nothing here sets it back to false.
            return canExecute;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data passed by the command. If the command does not require data to be passed, 
        /// this object can be set to null.</param>
        public void Execute(object parameter)
        {
            if (null != execute)
            {
                execute();
            }
        }

        /// <summary>
        /// Initializes the command.
        /// </summary>
        private void Initialize()
        {
            //Return already initialized.
            if (null != assetsInstallationCompletedListener)
            {
                return;
            }
            // Assigning the listener is what makes a second Initialize call return early.
            // Initialize can be reached both from the direct call and from
            // InitializationCompleted.
            this.assetsInstallationCompletedListener = new WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs>(this)
            {
                OnEventAction = (instance, source, eventArgs) => instance.OnPackageAssetsInstallationCompleted(source,eventArgs)
            };
            this.installer = PlaceService.Current.PlacesAssetsInstaller;
            // Subscribing before checking IsNewerAssetsPackageReady means a completion raised in
            // between still enables the command.
            this.installer.PackageAssetsInstallationCompleted += assetsInstallationCompletedListener.OnEvent;
            // The lock pairs with the one in OnPackageAssetsInstallationCompleted, the only other
            // place that sets canExecute.
            lock (syncRoot)
            {
                //If no newer assets are available, remove the installation completed listener and
                //enable the command for execution.
                if (!installer.IsNewerAssetsPackageReady)
                {
                    this.canExecute = true;
                    this.installer.PackageAssetsInstallationCompleted -= this.assetsInstallationCompletedListener.OnEvent;
                }
            }
            // This is raised even when canExecute is still false; bound controls then just read
            // the same value again.
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Raises the EventHandler CanExecuteChanged event.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the call.
            EventHandler handler = CanExecuteChanged;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Is called once the PlaceService ready event has been fired.<br/>
        /// Initialization will be done in OfflineAssetsInstallerCommand.Initialize(). 
        /// </summary>
        /// <param name="sender">The system-supplied parameter.</param>
        /// <param name="eventArgs">The system-supplied parameter.</param>
        private void OnPlaceServiceReady(object sender, EventArgs eventArgs)
        {
            if (this.placeServiceInitializedListener != null)
            {
                return;
            }
            // Ready is needed only once, so the listener is removed on first use.
            PlaceService.Ready -= this.placeServiceReadyListener.OnEvent;
            this.placeServiceInitializedListener = new WeakEventListener<OfflineAssetsInstallerCommand, object, EventArgs>(this)
            {
                OnEventAction = (instance, source, eventArgs) => instance.OnPlaceServiceInitialized(source, eventArgs)
            };
            // This follows the constructor's pattern: subscribe first, then treat a non-null
            // installer as initialization already done.
            PlaceService.Current.InitializationCompleted += placeServiceInitializedListener.OnEvent;

            if (null != PlaceService.Current.PlacesAssetsInstaller)
            {
                OnPlaceServiceInitialized(null, null);
            }
        }

        /// <summary>
        /// Is called once the PlaceService Initialization completed event has been fired.
        /// </summary>
        /// <param name="sender">The system-supplied parameter.</param>
        /// <param name="eventArgs">The system-supplied parameter.</param>
        private void OnPlaceServiceInitialized(object sender, EventArgs eventArgs) 
        {
            // The listener removes itself so that later InitializationCompleted events no longer
            // reach the command.
            PlaceService.Current.InitializationCompleted -= placeServiceInitializedListener.OnEvent;
            Initialize();
        }

        /// <summary>
        /// Is called once the installation for the offline asset package is completed.
        /// </summary>
        /// <param name="sender">The system-supplied parameter.</param>
        /// <param name="e">The system-supplied parameter.</param>
        private void OnPackageAssetsInstallationCompleted(object sender, EventArgs e)
        {
            // Completion enables the command once; the listener is removed so that later
            // completions are ignored.
            installer.PackageAssetsInstallationCompleted -= assetsInstallationCompletedListener.OnEvent;
            lock (syncRoot)
            {
                this.canExecute = true;
            }
            RaiseCanExecuteChanged();
        }
    }
}
