// Stand-in for Prime31's Flurry analytics plugin: events are only recorded, in a public list.
using System.Collections.Generic;

namespace Prime31
{
    public static class FlurryAnalytics
    {
        public static readonly List<KeyValuePair<string, Dictionary<string, string>>> loggedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public static void logEvent(string eventName, Dictionary<string, string> parameters)
        {
            var copy = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
            loggedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, copy));
        }
    }
}
