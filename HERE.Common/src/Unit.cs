#region

using System;

#endregion

// ReSharper disable once CheckNamespace

namespace HERE.Common
{
    /// <summary>
    ///     The Unit type
    /// </summary>
    public sealed class Unit
    {
        /// <summary>
        ///     The default unit instance
        /// </summary>
        public static readonly Unit Default = new Unit();

        /// <summary>
        ///     Invokes the specified action and returns the unit value.
        /// </summary>
        /// <param name="action">Action to invoke</param>
        /// <returns>Unit</returns>
        public static Unit AsUnit(Action action)
        {
            // Runs the action synchronously on the caller's thread, so any exception it throws
            // propagates and Default is not returned.
            action();
            // Always the same shared instance, so every Unit compares equal by reference.
            return Default;
        }

        /// <summary>
        ///     Prevents a default instance of the <see cref="Unit" /> class from being created.
        /// </summary>
        private Unit() { }
    }
}
