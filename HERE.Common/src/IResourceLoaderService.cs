#region


#endregion

// ReSharper disable once CheckNamespace

namespace HERE.Common
{
    /// <summary>
    ///     Resource loader service interface.
    ///     Provides access to resources via string resource names.
    /// </summary>
    public interface IResourceLoaderService
    {
        /// <summary>
        ///     Gets the resource data for the given resource.
        /// </summary>
        /// <param name="resource">Resource ID name</param>
        /// <returns>Returns a string representation of resource.</returns>
        string GetString(string resource);
    }
}
