namespace Drive.Controls.Toolkit
{
    using System;

    /// <summary>
    /// Enum used to specify an ExpansionMode
    /// </summary>
    public enum ExpansionMode
    {
        /// <summary>
        /// Expansion mode allowed
        /// </summary>
        ExpansionAllowed,

        /// <summary> 
        /// Expansion mode full screen only
        /// </summary>
        FullScreenOnly
    }
}
