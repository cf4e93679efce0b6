namespace Drive.Controls.Toolkit
{
    /// <summary>
    /// Specifies the slide and fade effect created by a SlideTransition.
    /// </summary>
    public enum SlideTransitionMode
    {
        /// <summary>
        /// Slide up and fade in effect
        /// </summary>
        SlideUpFadeIn,

        /// <summary>
        /// Slide up and fade out effect
        /// </summary>
        SlideUpFadeOut,

        /// <summary>
        /// Slide down and fade in effect
        /// </summary>
        SlideDownFadeIn,

        /// <summary>
        /// Slide down and fade out effect
        /// </summary>
        SlideDownFadeOut,

        /// <summary>
        /// Slide left and fade in effect
        /// </summary>
        SlideLeftFadeIn,

        /// <summary>
        /// Slide left and fade out effect
        /// </summary>
        SlideLeftFadeOut,

        /// <summary>
        /// Slide right and fade in effect
        /// </summary>
        SlideRightFadeIn,

        /// <summary>
        /// Slide right and fade out effect
        /// </summary>
        SlideRightFadeOut
    }
}
