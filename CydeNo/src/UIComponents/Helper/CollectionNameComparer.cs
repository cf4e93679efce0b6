using CydeNo.Services.Entities;
namespace CydeNo.UIComponents.Helper
{
    using System.Collections.Generic;

    /// <summary>
    /// Method to compare the names of the <see cref="Collection"/> object.
    /// </summary>
    public class CollectionNameComparer : IEqualityComparer<Collection>
    {
        /// <summary>
        /// Determines whether the passed objects have the same value.
        /// </summary>
        /// <param name="x">The first instance of <see cref="Collection"/></param>
        /// <param name="y">The second instance of <see cref="Collection"/></param>
        /// <returns>True if the name of the objects is equals, othrwise false.</returns>
        public bool Equals(Collection x, Collection y)
        {
            // Equality is by Name only, using ordinal, case-sensitive comparison: "Home" and
            // "home" differ. Both collections and their names must be non-null.
            return x.Name.Equals(y.Name);
        }

        /// <summary>
        /// Calculates the hash of the passed object.
        /// </summary>
        /// <param name="obj">The <see cref="Collection"/> object to get the hash code from.</param>
        /// <returns>The hash code of the Collection object.</returns>
        public int GetHashCode(Collection obj)
        {
            // Hashes only Name, keeping the hash consistent with Equals.
            return obj.Name.GetHashCode();
        }
    }
}
