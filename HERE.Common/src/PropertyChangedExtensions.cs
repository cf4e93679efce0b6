using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace HERE.Common
{
    /// <summary>
    /// Contains common extension methods for handling property changes.
    /// </summary>
    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Safe invocation of INotifyPropertyChanged delegates.
        /// </summary>
        /// <param name="obj">Instance that owns the event.</param>
        /// <param name="eventToRaise">PropertyChanged event instance to raise.</param>
        /// <param name="propertyName">Raise event for this property.</param>
        /// <param name="propertyType">Raise event for a property of this type.</param>
        public static void Notify(
            this INotifyPropertyChanged obj,
            PropertyChangedEventHandler eventToRaise,
            [CallerMemberName] string propertyName = null,
            Type propertyType = null)
        {
            if (eventToRaise != null)
            {
                // CallerMemberName fills propertyName with the calling member's name when omitted,
                // so a call from a setter names that property.
                eventToRaise(obj, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static void Notify<T>(
            this INotifyPropertyChanged obj,
            PropertyChangedEventHandler eventToRaise,
            Expression<Func<T>> property)
        {
            // Takes the property as a lambda such as () => Title instead of a string; T is passed
            // as the property type.
            Notify(obj, eventToRaise, ClassHelper.GetMemberName(property), typeof(T));
        }

        [Conditional("DEBUG")]
        private static void AssertExistingProperty(INotifyPropertyChanged obj, string propertyName, Type propertyType)
        {
            obj.GetType().GetRuntimeProperty(propertyName);
        }
    }
}
