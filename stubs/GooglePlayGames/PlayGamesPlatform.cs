// Stand-in for the Google Play Games plug-in (sign-in service): it never signs in, so the game keeps
// its achievements locally; unlock and increment calls answer "failed". Not the plug-in's code.
using System;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }

    public class Achievement
    {
        public int CurrentSteps;
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
        public static PlayGamesPlatform Activate() { return Instance; }

        public BasicApi.Achievement GetAchievement(string id) { return new BasicApi.Achievement(); }
        public void UnlockAchievement(string id, Action<bool> callback) { callback(false); }
        public void IncrementAchievement(string id, int steps, Action<bool> callback) { callback(false); }
    }
}
