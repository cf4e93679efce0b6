using System;

namespace CydeNo.OneWorld
{
    ///<summary>
    /// Obsolete. For backward compatibility.
    ///</summary>
    [Obsolete("Will be removed in the next version of OneWorld. Use a MapHandledEventArgs instead")]
    public class MapHandledEvent : MapHandledEventArgs
    {
    }
}
