/*
 * Hands out the analytics and Scbe services as read-only properties.
 */
using HERE.Analytics;

namespace HERE.Account
{
    public interface IServiceFactory
    {
        IAnalyticsService Analytics { get; }
        IScbeService Scbe { get; }
    }
}
