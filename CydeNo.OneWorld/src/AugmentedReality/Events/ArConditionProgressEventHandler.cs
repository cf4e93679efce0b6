namespace CydeNo.OneWorld.AugmentedReality.Events
{
    /// <summary>
    /// Represents a method that will handle the ArConditionProgress event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="checkArgs">Event data.</param>
    internal delegate void ArConditionProgressEventHandler(object sender, ArConditionProgressArgs checkArgs);
}
