using System.Windows.Media.Animation;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for drag observers
    /// </summary>
    public interface IDragObserver
    {
        /// <summary>
        /// Object that moves the control. If it is null no movement is needed.
        /// </summary>
        DoubleAnimation DragAnimation { get; }

        /// <summary>
        /// Move the control accordingly.
        /// </summary>
        /// <param name="proportion">Portion of the distance where the drag event started and the distance to move</param>
        void Drag(double proportion);

        /// <summary>
        /// Initialize the movement of the control.
        /// </summary>
        /// <param name="proportion">Portion of the distance where the drag event started and the distance to close menu</param>
        /// <param name="duration">The length of the animation.</param>
        void InitializeDragAnimation(double proportion, double duration, IEasingFunction easingFunction);

        /// <summary>
        /// Callback for the new drag animation start
        /// </summary>
        void DragAnimationDone();
    }
}
