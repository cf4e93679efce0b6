using System;
using System.Diagnostics;

namespace CydeNo.Logging
{
    /// <summary>
    /// Logging of exceptions the app catches and goes on after.
    /// </summary>
    public static class DebugExtensions
    {
        public static void Catch(Exception exception)
        {
            Debug.WriteLine("Caught: " + exception);
        }
    }
}
