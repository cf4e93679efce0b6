namespace CydeNo.UIProcess
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Handles visual state manager transitions for control subparts.
    /// </summary>
    public class PageStateManager : VisualStateManager
    {
        #region Constants and Enums
        private static readonly PageStateManager StateManager;
        #endregion

        #region Static Variables
        static PageStateManager()
        {
            PageStateManager.StateManager = new PageStateManager();
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Transitions to specified state.
        /// </summary>
        /// <param name="control">Control to transition.</param>
        /// <param name="parentLayoutRoot">Grid found in the UserControl base class.</param>
        /// <param name="childLayoutRoot">Grid found in the custom control.</param>
        /// <param name="stateName">Name of the state to transition to.</param>
        /// <param name="useTransitions"><c>True</c> if transitions should be used, <c>false</c> in other way.</param>
        public static bool TransitionToState(
            Control control, 
            FrameworkElement parentLayoutRoot, 
            FrameworkElement childLayoutRoot, 
            string stateName, 
            bool useTransitions)
        {
            // States declared on the child layout root take precedence over same-named states on
            // the parent.
            var groups = VisualStateManager.GetVisualStateGroups(childLayoutRoot);
            foreach (VisualStateGroup group in groups)
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name.Equals(stateName))
                    {
                        // GoToStateCore is protected on VisualStateManager, so this shared
                        // subclass instance is the way to reach it from a static helper.
                        return PageStateManager.StateManager.GoToStateCore(control, childLayoutRoot, state.Name, group, state, useTransitions);
                    }
                }
            }

            groups = VisualStateManager.GetVisualStateGroups(parentLayoutRoot);
            foreach (VisualStateGroup group in groups)
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name.Equals(stateName))
                    {
                        // A state found on the parent is applied with the parent layout root
                        // as the state group root.
                        return PageStateManager.StateManager.GoToStateCore(control, parentLayoutRoot, state.Name, group, state, useTransitions);
                    }
                }
            }

            // False means no group in either root declares a state with that name.
            return false;
        }

        #endregion
    }
}
