/*
 * NoPlacesView is an alias of EmptyView (2), so LoadingView continues at 3.
 */
namespace CydeNo.UIProcess.ViewModels
{
    public enum CollectionsView
    {
        PlacesView,
        FtuView,
        EmptyView,
        NoPlacesView = EmptyView,
        LoadingView,
        CollectionsListView,
        SignInView,
        SortView
    }
}
