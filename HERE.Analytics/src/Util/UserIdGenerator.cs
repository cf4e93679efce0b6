using System;

namespace HERE.Analytics.Util
{
    /// <summary>
    /// User identifier generator.
    /// </summary>
    internal class UserIdGenerator
    {
        /// <summary>
        /// Generates the user identifier.
        /// </summary>
        /// <returns>The user identifier.</returns>
        public static string GenerateUserId()
        {
            // Each call yields a new random GUID in its default hyphenated form. Callers that need
            // a stable id must store it.
            return Guid.NewGuid().ToString();
        }
    }
}
