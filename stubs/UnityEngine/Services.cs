// Stand-in for the Unity engine's services: Unity Analytics (events recorded in EngineHost.AnalyticsEvents)
// and the Social API (no Game Center here: sign-in always fails).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4,
        TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7,
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            var copy = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            EngineHost.AnalyticsEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, copy));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        string userName { get; }
        string id { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
            public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "Authentication is not available.");
            public bool authenticated => false;
            public bool underage => false;
            public string userName => "";
            public string id => "0";
        }
        static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser => user;
    }
}
