using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// A hold on the compass from CompassService.Start; CompassService.Stop releases it.
    /// </summary>
    internal interface ICompassToken : IDisposable
    {
    }
}
