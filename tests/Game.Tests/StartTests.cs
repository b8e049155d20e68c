using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        public StartTests() { TestGame.Fresh(); }

        [Fact]
        public void IntroGoesThroughTheLoaderToTheMenu()
        {
            PlayerLoop.Load("Intro");
            PlayerLoop.Run(3.2f);
            Assert.Equal("LevelLoader", SceneManager.GetActiveScene().name);
            Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text.StartsWith("Hint:"));
            PlayerLoop.Run(1f);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.False(LocalPlayer.Instance().Services);
            Assert.False(PTSGlobals.BillerReady);
        }

        [Fact]
        public void SaveLoadsIntoAFreshPlayer()
        {
            GameDataProperties data = TestGame.NewGameData();
            LocalPlayer first = TestGame.NewLocalPlayer();
            first.XP = 1234;
            first.MusicVolume = 0.7f;
            first.InputMode = InputMode.eButtons;
            first.Gearbox = GearboxType.eManual;
            first.Traffic = false;
            VehicleProperties taxi = data.GetVehicle((int)GameVehicle.Type.Taxi_City);
            taxi.XP = 300;
            taxi.Upgrades[0].Active = true;
            taxi.Levels[0].MaxMission = 2;
            taxi.Levels[0].ActiveMission = 1;
            taxi.ActivePaint = 1;
            taxi.ActiveLevel = 1;
            first.Save(data);

            GameDataProperties other = TestGame.NewGameData();
            LocalPlayer second = TestGame.NewLocalPlayer();
            Assert.True(second.Load(other));
            Assert.Equal(1234, second.XP);
            Assert.Equal(0.7f, second.MusicVolume);
            Assert.Equal(InputMode.eButtons, second.InputMode);
            Assert.Equal(GearboxType.eManual, second.Gearbox);
            Assert.False(second.Traffic);
            VehicleProperties loaded = other.GetVehicle((int)GameVehicle.Type.Taxi_City);
            Assert.Equal(300, loaded.XP);
            Assert.True(loaded.Upgrades[0].Active);
            Assert.Equal(2, loaded.Levels[0].MaxMission);
            Assert.Equal(1, loaded.Levels[0].ActiveMission);
            Assert.Equal(1, loaded.ActivePaint);
            Assert.Equal(1, loaded.ActiveLevel);
            Assert.Equal(0, other.GetVehicle(0).XP);
        }

        [Fact]
        public void SaveWhoseSerialDoesNotMatchIsRefused()
        {
            GameDataProperties data = TestGame.NewGameData();
            LocalPlayer first = TestGame.NewLocalPlayer();
            first.XP = 50;
            first.Save(data);
            string serial = PlayerPrefs.GetString("serial");
            string forged = "{\"XP\":99999}";
            PlayerPrefs.SetString("save", SSTools.Encrypt(forged, "SS" + SystemInfo.deviceUniqueIdentifier, SSTools.GetBytes(serial)));

            LocalPlayer second = TestGame.NewLocalPlayer();
            Assert.False(second.Load(data));
            Assert.Equal(0, second.XP);
        }
    }
}
