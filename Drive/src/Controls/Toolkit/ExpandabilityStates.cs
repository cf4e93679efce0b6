namespace Drive.Controls.Toolkit
{
using System;

/// <summary>
/// Enum used to specify the expandability
/// </summary>
internal enum ExpandabilityStates
{
    /// <summary>
    /// Expandable
    /// </summary>
    Expandable,

    /// <summary>
    /// Non-Expandable
    /// </summary>
    NonExpandable
}
}
