using System;
using System.Collections.Generic;
using System.Linq;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    /// <summary>
    /// Represents a 2 part wide version number (format: Major.Minor)
    /// </summary>
    public struct ProtocolVersion
    {        
        public readonly int Major;
        public readonly int Minor;

        private ProtocolVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Creates a basic protocol version object from a string version (format: v.Major.Minor)
        /// </summary>
        /// <param name="version">A string version</param>
        /// <returns>A new protocol version object. If it was unable to parse the string, then returns null.</returns>
        public static ProtocolVersion? Create(string version)
        {
            // The string is split on 'v' and '.', and the empty piece before the leading 'v' is
            // skipped. For example, "v2.2" gives ["", "2", "2"], which becomes 2.2.
            var versions = new List<int>(
                (version ?? string.Empty).Split(new[] { 'v', '.' })
                .Skip(1).Take(2).Select(str => str.ToInt())            
                .Where(ver => ver.HasValue).Select(ver => ver.Value));

            // Null, empty, non-numeric or one-part input leaves fewer than two numbers and returns
            // null.
            if (versions.Count != 2)
            {
                return null;
            }
            
            return new ProtocolVersion(versions[0], versions[1]);
        }

        public Version ToVersion()
        {
            return new Version(Major, Minor);
        }
    }
}
