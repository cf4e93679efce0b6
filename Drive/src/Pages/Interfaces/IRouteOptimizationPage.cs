/*
 * Route optimization view contract: a scroll container and three calls that each mark one
 * optimization choice.
 */
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IRouteOptimizationPage : IPage
    {
        ScrollableContainer PageScrollableContainer { get; }

        void CheckEconomicItem();
        void CheckFastestItem();
        void CheckShortestItem();
    }
}
