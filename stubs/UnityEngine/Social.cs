// Stand-in for UnityEngine.Social (platform sign-in): nobody is ever signed in; Authenticate calls back
// "not signed in" at once. Not Unity's code.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
        UserState state { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class NobodySignedIn : ILocalUser
        {
            public void Authenticate(Action<bool> callback) { callback(false); }
            public bool authenticated { get { return false; } }
            public string id { get { return string.Empty; } }
            public string userName { get { return string.Empty; } }
            public UserState state { get { return UserState.Offline; } }
        }

        public static ILocalUser localUser { get; } = new NobodySignedIn();

        public static void ShowAchievementsUI() { }
    }
}
