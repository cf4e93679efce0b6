/*
 * Defines how analytics code asks its host to open a URI.
 */
using System;

namespace HERE.Analytics.Phone
{
    public interface IAnalyticsNavigator
    {
        void Navigate(Uri uri);
    }
}
