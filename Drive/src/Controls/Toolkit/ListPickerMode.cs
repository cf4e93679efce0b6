namespace Drive.Controls.Toolkit
{
/// <summary>
/// Possible modes for a list picker
/// </summary>
public enum ListPickerMode
{
    /// <summary>
    /// Normal mode
    /// </summary>
    Normal,

    /// <summary>
    /// Expanded mode
    /// </summary>
    Expanded,

    /// <summary>
    /// Full mode
    /// </summary>
    Full
}
}
