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
    }
}
