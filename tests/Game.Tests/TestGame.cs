using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Starts each test as a fresh run of the game: new save folder, no objects, no singletons.</summary>
    public static class TestGame
    {
        public static void Fresh()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pts-tests", Guid.NewGuid().ToString("N"));
            PlayerLoop.Clear();
            Example.Scenes.Register();
            Reset(typeof(LocalPlayer));
            Reset(typeof(AchievementManager));
        }

        static void Reset(Type singleton)
        {
            singleton.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>A second LocalPlayer, as a later start of the game would make.</summary>
        public static LocalPlayer NewLocalPlayer()
        {
            return (LocalPlayer)Activator.CreateInstance(typeof(LocalPlayer), true);
        }

        public static GameDataProperties NewGameData()
        {
            return UnityEngine.Object.Instantiate(Example.Scenes.GameData()).GetComponent<GameDataProperties>();
        }
    }
}
