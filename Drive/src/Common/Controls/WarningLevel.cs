namespace Drive.Common.Controls
{
    /// <summary>
    /// How much the traffic on a commute differs from the usual, as the tiles show it.
    /// </summary>
    public enum WarningLevel
    {
        None,
        Regular,
        Medium,
        High,
        AboveTypIncident,
        Blocked
    }
}
