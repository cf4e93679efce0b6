using System;
using System.Windows.Media.Animation;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// States of the drawer menu
    /// </summary>
    public enum DrawerMenuState
    {
        /// <summary>
        /// FullscreenMap is the only state in which the page number passed to InitializeAnimation
        /// and Move is used.
        /// </summary>
        Open,
        Closed,
        FullscreenMap,
        /// <summary>
        /// The map's name for Open: the drawer is open and the map above it reduced.
        /// </summary>
        Reduced = Open
    };

    /// <summary>
    /// Interface for drawer menu panels
    /// </summary>
    public interface IDrawerControl
    {
        /// <summary>
        /// Object that moves the control. If it is null no movement is needed.
        /// </summary>
        DoubleAnimation Animation { get; }

        /// <summary>
        /// Target position of the control measured from the panel position.
        /// </summary>
        double PanelTargetOffset { set; }

        /// <summary>
        /// Height of the top control
        /// </summary>
        double TopControlHeight { set; }

        /// <summary>
        /// Height of the screen in portrait orientation
        /// </summary>
        double PageHeight { set; }

        /// <summary>
        /// Initializes movement of the panel to the particular state.
        /// </summary>
        /// <param name="nextState">New state of the panel</param>
        /// <param name="nextPageNumber">Page number, used only when nextState is Fullscreen</param>
        /// <param name="duration">The length of the animation.</param>
        /// <param name="easingFunction">Easing function</param>
        void InitializeAnimation(DrawerMenuState nextState, uint nextPageNumber, double duration, IEasingFunction easignFunction);

        /// <summary>
        /// Move the control to the final position.
        /// </summary>
        /// <param name="nextState">New state of the panel</param>
        /// <param name="pageNumber">Page number to open when nextState is Fullscreen</param>
        void Move(DrawerMenuState nextState, uint nextPageNumber);

        /// <summary>
        /// Whether the control needs to move
        /// </summary>
        /// <param name="state">Next state of the drawer menu</param>
        /// <param name="pageNumber">The number of the page we are on when the drawer is in fullscreen mode</param>
        /// <returns>true if the control position needs to be updated</returns>
        bool NeedsMove(DrawerMenuState state, uint pageNumber);

        /// <summary>
        /// Calculates and set target position for delta movement.
        /// </summary>
        /// <param name="delta">Dealt amount of movement</param>
        void Move(double delta);

        /// <summary>
        /// Callback for the new animation start
        /// </summary>
        void AnimationDone();
    }
}
