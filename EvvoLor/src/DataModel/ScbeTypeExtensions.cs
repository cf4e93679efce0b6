using System;
using System.Reflection;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// The per-type settings of ScbeObject, read from a type's attributes.
    /// </summary>
    internal static class ScbeTypeExtensions
    {
        public static string ScbeTypeName(this Type type)
        {
            return ScbeObject.ScbeTypeName(type);
        }

        public static bool SupportsSoftDelete(this Type type)
        {
            return ScbeObject.SupportsSoftDelete(type);
        }

        public static bool SupportsCollections(this Type type)
        {
            return ScbeObject.SupportsCollections(type);
        }

        public static bool SupportsMemberLimit(this Type type)
        {
            return ScbeObject.SupportsMemberLimit(type);
        }

        public static bool SupportsSync(this Type type)
        {
            return ScbeObject.SupportsSync(type);
        }

        public static bool IsAChild(this Type type)
        {
            return ScbeObject.IsAChild(type);
        }

        public static PropertyInfo GetMemberLimitOrderProperty(this Type type)
        {
            return ScbeObject.GetMemberLimitOrderProperty(type);
        }
    }
}
