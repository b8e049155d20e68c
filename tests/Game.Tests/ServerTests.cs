using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class ServerTests
    {
        static GameServer.Server Server { get { return Example.Scenes.Server; } }

        public ServerTests()
        {
            TestGame.Fresh();
        }

        static void Rename(string name, string password)
        {
            if (Active is WelcomSheet) TestGame.Do("press WelcomSheet.OnChangeProfile", "wait 1");
            TestGame.Do("set ChangeNameSheet.ProfileName " + name,
                "set ChangeNameSheet.Password \"" + password + "\"", "press ChangeNameSheet.OnSaveButton", "wait 0.1");
        }

        static string[] Labels()
        {
            return Object.FindObjectsOfType<UILabel>().Select(l => l.text).ToArray();
        }

        [Fact]
        public void WelcomeShowsTheNewsAndTakesTheServersSettings()
        {
            Server.AdConf = 5;
            Server.Special = 2;
            Open();
            Assert.Equal("Driver1", Local.ActiveProfile.Name);
            Assert.Equal(5, Local.AdConf);
            Assert.Equal(2, PTSGlobals.Special);
            TestGame.Restart();
            Open();
            Assert.Equal("Welcome to Public Transport Simulator!", Notice);
            TestGame.Do("wait 5");
            Assert.Equal("New buses every month.", Notice);
        }

        [Fact]
        public void ANameIsRegisteredWithItsPasswordAndATakenOneIsRefused()
        {
            Open();
            TestGame.Do("wait 5");
            Rename("Al", "secret");
            Assert.Equal("Profile name must be at least 3 characters!", Notice);
            Assert.Equal("Driver1", Server.Profiles[0].Name);
            Rename("Alice", "secret");
            Assert.Equal("Alice", Server.Profiles[0].Name);
            Assert.Equal("secret", Server.Profiles[0].Password);

            TestGame.Do("restart fresh", "wait 5");
            Rename("alice", "");
            Assert.Equal("Sorry 'alice' is taken!", Notice);
            Rename("Alice", "wrong");
            TestGame.Do("wait 5");
            Assert.Equal("Profile not available!", Notice);
            Assert.Equal("Driver2", Local.ActiveProfile.Name);
        }

        [Fact]
        public void ASaveOnTheServerIsLoadedOnAnotherDeviceAndAFinishedMissionUploadsIt()
        {
            Open();
            Local.XP = 777;
            Rename("Alice", "secret");
            TestGame.Do("wait 1");
            Assert.Contains("\"XP\"", Server.Profiles[0].Save);

            TestGame.Do("restart fresh", "wait 5");
            Assert.Equal(0, Local.XP);
            Rename("Alice", "secret");
            Assert.Equal(777, Local.XP);
            Assert.Equal("Alice", Local.ActiveProfile.Name);

            string before = Server.Profiles[0].Save;
            VehicleProperties bus = Data.GetVehicle(0);
            Local.ActiveMission = bus.Levels[0].LevelData.Missions[0];
            Local.ActiveMission.Success = true;
            Local.ActiveProfile.AddStats().XP = 40;
            Local.MenuMode = MenuMode.eCompleted;
            Local.Rated = true;
            Open();
            TestGame.Do("wait 6", "press CompletedSheet.OnNextButton", "wait 7");
            Assert.Equal(817, Local.XP);
            Assert.NotEqual(before, Server.Profiles[0].Save);
            LocalPlayer other = TestGame.NewLocalPlayer();
            string save = Server.Profiles[0].Save;
            Dictionary<string, object> reply = new Dictionary<string, object> { { "save", SSTools.GetBase64(System.Text.Encoding.UTF8.GetBytes(save)) },
                { "savekey", "k" }, { "ss", SSTools.GetBase64(SSTools.GetMD5(Server.Offset + "SS" + save + Server.Offset)) } };
            Assert.True(other.LoadServerSave(reply, TestGame.NewGameData(), Server.Offset));
            Assert.Equal(817, other.XP);
        }

        [Fact]
        public void LeaderboardsPageInScrollForMoreAndShowThePlayersRow()
        {
            Open();
            TestGame.Do("press WelcomSheet.OnLeaderboardsButton", "wait 1");
            Assert.Contains("1. Driver B1", Labels());
            Assert.Contains("98km 500m", Labels());
            for (int i = 0; i < 6; i++) TestGame.Do("scroll Panel 500");
            TestGame.Do("wait 1");
            Assert.Contains("33. Driver H33", Labels());
            TestGame.Do("press Leaderboard.OnShowMeToggle", "wait 1");
            Assert.Contains("[ffff00]61. Driver1[-]", Labels());
        }

        [Fact]
        public void WithNoServerTheMenuOpensOfflineAndSaysSo()
        {
            Server.Dispose();
            Open();
            Assert.IsType<WelcomSheet>(Active);
            Assert.Equal("Offline Driver", Local.ActiveProfile.Name);
            Rename("Alice", "secret");
            Assert.NotEmpty(Notice);
            Assert.True(((ChangeNameSheet)Active).SaveBtn.isEnabled);

            Example.Scenes.Server = Example.Scenes.NewServer();
            APIManager api = Object.FindObjectOfType<APIManager>();
            api.Server = api.DuxServer = Server.Url;
            Rename("Alice", "secret");
            Assert.Equal("Alice", Local.ActiveProfile.Name);
            Assert.Equal("secret", Server.Profiles[0].Password);
        }

        [Fact]
        public void AServerSaveWhoseSerialDoesNotMatchIsNotLoaded()
        {
            LocalPlayer local = TestGame.NewLocalPlayer();
            string save = "{\"XP\":31000}";
            Dictionary<string, object> reply = new Dictionary<string, object> { { "save", SSTools.GetBase64(System.Text.Encoding.UTF8.GetBytes(save)) },
                { "savekey", "k" }, { "ss", SSTools.GetBase64(SSTools.GetMD5("other" + "SS" + save + "other")) } };
            Assert.False(local.LoadServerSave(reply, TestGame.NewGameData(), Server.Offset));
            Assert.Equal(0, local.XP);
        }

        [Fact]
        public void TheRowCacheKnowsTheRunOfLoadedRowsAndDropsTheOldestChunk()
        {
            SSChunkList<IList<int>> rows = new SSChunkList<IList<int>>(2, 10);
            for (int i = 5; i < 20; i++) rows[i] = new[] { i };
            Assert.Equal(5, rows.GetMinIndex(12));
            Assert.Equal(19, rows.GetMaxIndex(12));
            rows[25] = new[] { 25 };
            Assert.Null(rows[7]);
            Assert.Equal(10, rows.GetMinIndex(12));
        }
    }
}
