namespace HERE.Common
{
    public enum EnvironmentType
    {
        /// <summary>
        /// Zero is the default for an unset field, so None marks no chosen environment.
        /// </summary>
        None = 0,
        Backstage = 1,
        Staging = 2,
        Production = 3,
        /// <summary>
        /// Same value as None: a configuration that chose no environment.
        /// </summary>
        Unknown = None,
        Release = 4,
        ReleaseBeta = 5,
        Experimental = 6,
        WindowsPhone = 7,
        Demo = 8,
        QA = 9,
    }
}
