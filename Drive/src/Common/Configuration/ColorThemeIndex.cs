namespace Drive.Common.Configuration
{
    /// <summary>
    /// The colour themes of the start tiles; named by the pinning helpers, which use no value of it.
    /// </summary>
    public enum ColorThemeIndex
    {
    }
}
