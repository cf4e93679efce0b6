using System;
using HERE.Analytics.Model;

namespace HERE.Analytics.Util
{
    /// <summary>
    /// Maps the stored type name of an event to the event class that reads it back.
    /// </summary>
    internal static class ActionTypes
    {
        public static BaseAnalyticsEvent CreateForType(string type)
        {
            switch (type)
            {
                case "track":
                    return new Track();
                case "screen":
                    return new Screen();
                case "page":
                    return new Page();
                case "identify":
                    return new Identify();
                case "alias":
                    return new Alias();
                case "group":
                    return new Group();
                default:
                    throw new ArgumentException("Unknown analytics event type: " + type, "type");
            }
        }
    }
}
