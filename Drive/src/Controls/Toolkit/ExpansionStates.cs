namespace Drive.Controls.Toolkit
{
using System;

/// <summary>
/// Enum used to specify an expansion state
/// </summary>
internal enum ExpansionStates
{
    /// <summary>
    /// Collapsed
    /// </summary>
    Collapsed,

    /// <summary>
    /// Epanded
    /// </summary>
    Expanded
}
}
