// --------------------------------------------------------------------------
// <summary>
// Command that will be attached to the UI.
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents.Routes.Commands
{
    using System;
    using System.Windows.Input;
    using static RouteEngines.RouteProvider;

    /// <summary>
    /// Command that will be attached to the UI.
    /// </summary>
    public class TransportModeCommand : ICommand
    {
        private readonly TransportModeChangedEventHandler handler;

        private bool raisingCanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportModeCommand" /> class.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public TransportModeCommand(TransportModeChangedEventHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// This event would be fired in the case the state of command changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // A bool parameter only serves to raise CanExecuteChanged, unless it is already being
            // raised; whatever the parameter, the command always reports that it can run.
            if (parameter is bool && this.CanExecuteChanged != null && !this.raisingCanExecuteChanged)
            {
                this.raisingCanExecuteChanged = true;
                try
                {
                    this.CanExecuteChanged(this, EventArgs.Empty);
                }
                finally
                {
                    this.raisingCanExecuteChanged = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // A non-string, null or empty parameter, or a missing handler, makes the call do
            // nothing.
            if (!(parameter is string) || string.IsNullOrEmpty((string)parameter) || this.handler == null) return;
            string name = (string)parameter;
            // Any name other than exactly "Walk" or "Pt" falls back to Car; the comparison is
            // ordinal and case-sensitive, so "walk" gives Car.
            TransportMode mode = TransportMode.Car;

            if (name == TransportMode.Walk.ToString())
            {
                mode = TransportMode.Walk;
            }
            else if (name == TransportMode.Pt.ToString())
            {
                mode = TransportMode.Pt;
            }

            // The handler runs synchronously on the caller's thread.
            this.handler(this, new TransportModeChangedEventArgs(mode));
        }
    }
}
