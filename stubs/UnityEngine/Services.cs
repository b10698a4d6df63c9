// Stand-in for the Unity engine's services: Unity Analytics (events are accepted, not kept) and the
// Social API (no Game Center here: sign-in always fails).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, InvalidData = 6 }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return string.IsNullOrEmpty(customEventName) ? AnalyticsResult.InvalidData : AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }
        static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser => user;
    }
}
