using System;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Custom visual state manager which overrides the default control.GotoState behavior
    /// The visual state would be only triggered if the parent visual state group and the other state are not the same
    /// </summary>
    internal class BubbleStateManager : VisualStateManager
    {
        private static BubbleStateManager visualStateManager;

        private static BubbleStateManager Current
        {
            // The instance is created lazily on first use and shared by all bubbles.
            get { return visualStateManager ?? (visualStateManager = new BubbleStateManager()); }
        }

        /// <summary>
        /// Transition the bubble into the given visual state
        /// </summary>
        /// <param name="bubble">The bubble to be transitioned</param>
        /// <param name="stateName">The name of the visual state</param>
        /// <param name="useTransitions">True to transition using the transitions, otherwise false.</param>
        public static bool TransitionToState(InfoBubbleBase bubble, string stateName, bool useTransitions)
        {
            if (bubble == null)
            {
                return false;
            }

            // If the root content has children, the first child is taken as the grid that holds
            // the visual state groups. Otherwise the root content itself must be that grid.
            Grid rootGrid = bubble.RootContent.Children.Count > 0 ? 
                bubble.RootContent.Children[0] as Grid : bubble.RootContent;

            var visualStateGroups = VisualStateManager.GetVisualStateGroups(rootGrid);
            foreach (VisualStateGroup visualGroup in visualStateGroups)
            {
                // Iterate through the states to find the desired state
                foreach (VisualState visualState in visualGroup.States)
                {
                    // The name comparison is case-sensitive, and the first matching state in any
                    // group is used.
                    if (visualState.Name.Equals(stateName))
                    {
                        // GoToStateCore is called directly, bypassing the control's own GoToState,
                        // so the state is applied on the grid found above.
                        return Current.GoToStateCore(bubble, rootGrid, visualState.Name, visualGroup, visualState, useTransitions);
                    }
                }

            }
            // Returns false when no group defines a state with this name.
            return false;
        }
    }
}
