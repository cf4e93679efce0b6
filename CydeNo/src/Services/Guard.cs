using System;

namespace CydeNo.Services
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    internal static class Guard
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when it is null.
        /// </summary>
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
