/*
 * Sort keys for collections, where Name is zero and the default.
 */
namespace CydeNo.UIProcess.ViewModels
{
    public enum CollectionsSortBy
    {
        Name,
        Distance,
        LastUpdated,
        LastCollected,
        Category,
        City
    }
}
