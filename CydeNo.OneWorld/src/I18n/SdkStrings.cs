namespace CydeNo.OneWorld.I18n
{
    /// <summary>
    /// Indexer class to access to the resources
    /// </summary>
    [System.Obsolete("Do not use. This class will be removed in the next release")]
    public class SdkStrings
    {
        /// <summary>
        /// Every SdkStrings instance shares this one SdkResources object. Its properties are
        /// static, so the instance is only a binding handle.
        /// </summary>
        private static readonly SdkResources LocalizedStrings = new SdkResources();

        /// <summary>
        /// Accessor to resources
        /// </summary>
        public SdkResources AppResources
        {
            get { return LocalizedStrings; }
        }
    }
}
