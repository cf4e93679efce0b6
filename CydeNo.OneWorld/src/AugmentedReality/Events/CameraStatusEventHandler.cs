namespace CydeNo.OneWorld.AugmentedReality.Events
{
    /// <summary>
    /// Represents a method that will handle the Status Change event of the camera provider.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The event data.</param>
    internal delegate void CameraStatusEventHandler(object sender, CameraStatusEventArgs args);
}
