namespace CydeNo.OneWorld
{
    /// <summary>
    /// Interface for object which has a secondary action, accessible via a popup.
    /// </summary>
    public interface ISecondaryAction
    {
        /// <summary>
        /// Raised when the secondary action was tapped by the user.
        /// </summary>
        event SecondaryActionTapEventHandler SecondaryActionTap;
    }
}
