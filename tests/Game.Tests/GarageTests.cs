using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class GarageTests
    {
        public GarageTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
        }

        /// <summary>What a player has earned: XP, and the city bus's XP and missions opened.</summary>
        static void Earn(int xp, int busXP, int maxMission)
        {
            Local.XP = xp;
            Data.GetVehicle(0).XP = busXP;
            Data.GetVehicle(0).Levels[0].MaxMission = maxMission;
            Local.Save(Data);
            TestGame.Restart();
            Open();
        }

        [Fact]
        public void CarsLockByXpAndTheChosenVehiclePaintAndUpgradeAreKept()
        {
            Earn(200, 250, 0);
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press UICenterOnChild.CenterOn CarItem(Clone)[2]");
            Assert.Equal("1300 XP short", Notice);
            Assert.Equal("disabled", Widget("NextButton"));
            TestGame.Do("press UICenterOnChild.CenterOn CarItem(Clone)[1]");
            Assert.Equal((int)GameVehicle.Type.Taxi_City, Local.VehicleID);
            Assert.Equal("disabled", Widget("EditDisplayBtn"));
            TestGame.Do("key Escape", "wait 1");

            TestGame.Restart();
            Open();
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1");
            Assert.Equal((int)GameVehicle.Type.Taxi_City, Local.VehicleID);
            Assert.Equal("disabled", Widget("EditDisplayBtn"));
            TestGame.Do("press UICenterOnChild.CenterOn CarItem(Clone)[0]", "set Paint2 true", "set Upgrade2 true");
            Assert.Equal("enabled", Widget("EditDisplayBtn"));
            Assert.Equal("Seatbelt", Notice);
            TestGame.Do("press VehicleUpgradeHelper.OnLockClicked Upgrade1");
            Assert.Equal("50 XP short", Notice);
            TestGame.Do("key Escape", "wait 1");

            TestGame.Restart();
            Open();
            VehicleProperties bus = Data.GetVehicle(0);
            Assert.Equal(0, Local.VehicleID);
            Assert.Equal(1, bus.ActivePaint);
            Assert.True(bus.Upgrades[1].Active);
            Assert.False(bus.Upgrades[0].Active);
        }

        [Fact]
        public void DisplayTextsAreCheckedThenSaved()
        {
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnEditVehicleDisplays",
                "set CarSelectionSheet.LongLCD \"Line_5\" OnEditDisplayCompleted");
            Assert.StartsWith("Invalid character '_'", Notice);
            TestGame.Do("set CarSelectionSheet.LongLCD \"Line 5\"", "set CarSelectionSheet.ShortLCD 1234 OnEditDisplayCompleted");
            Assert.Equal("JALLEREL PTS 1.32!", Local.LCDLong);
            Assert.Equal("132", Local.LCDShort);
            TestGame.Do("set CarSelectionSheet.ShortLCD 5 OnEditDisplayCompleted");

            TestGame.Restart();
            Open();
            Assert.Equal("LINE 5", Local.LCDLong);
            Assert.Equal("5", Local.LCDShort);
        }

        [Fact]
        public void MissionsAreChosenAndGoLoadsTheLevel()
        {
            Earn(100, 0, 2);
            Local.Gearbox = GearboxType.eManual;
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnNextButton", "wait 1");
            Assert.Equal("Training", ((MissionsSheet)Active).LevelName.text);
            TestGame.Do("set Mission3 true");
            Assert.Same(Data.GetVehicle(0).Levels[0].LevelData.Missions[2], Local.ActiveMission);
            Assert.Equal("3 bus stops!", Notice);
            Assert.Throws<System.ArgumentException>(() => Example.Program.Command("set Mission4 true"));
            bool rain = Local.Weather;
            TestGame.Do("press MissionsSheet.OnDayNightButton", "press MissionsSheet.OnWeatherButton");
            Assert.Equal(1, Data.GetVehicle(0).Levels[0].DayTime);
            Assert.NotEqual(rain, Local.Weather);

            TestGame.Do("press UICenterOnChild.CenterOn Level(Clone)[1]", "press MissionsSheet.OnNextButton", "wait 1");
            Assert.IsType<MissionsSheet>(Active);
            TestGame.Do("press UICenterOnChild.CenterOn Level(Clone)[0]", "press MissionsSheet.OnNextButton", "wait 2");
            Assert.Equal("TrainingTrack", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void FirstRunAsksForTheInputModeThenTheGearbox()
        {
            Local.Gearbox = GearboxType.eNone;
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnNextButton", "wait 1",
                "press MissionsSheet.OnNextButton", "wait 1");
            Assert.IsType<SelectInputSheet>(Active);
            TestGame.Do("set SelectInputSheet.PlayerInput[1] true OnPlayerInputChanged", "press SelectInputSheet.OnNextButton", "wait 1");
            Assert.IsType<GearboxSheet>(Active);
            TestGame.Do("set GearboxSheet.Gearbox[2] true OnGearboxChanged", "press GearboxSheet.OnNextButton", "wait 2");
            Assert.Equal("TrainingTrack", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            LocalPlayer second = TestGame.NewLocalPlayer();
            Assert.True(second.Load(TestGame.NewGameData()));
            Assert.Equal(InputMode.eButtons, second.InputMode);
            Assert.Equal(GearboxType.eManual, second.Gearbox);
        }

        [Fact]
        public void ResultsCountUpGiveTheXpAndOpenTheNextMission()
        {
            Earn(1200, 0, 2);
            Local.Rated = true;
            VehicleProperties bus = Data.GetVehicle(0);
            bus.Levels[0].ActiveMission = 2;
            Local.ActiveMission = bus.Levels[0].LevelData.Missions[2];
            Local.ActiveMission.Success = true;
            Stats stats = Local.ActiveProfile.AddStats();
            stats.XP = 400;
            stats.Distance = 3;
            stats.BusPassengers = 12;
            Local.MenuMode = MenuMode.eCompleted;
            Local.Save(Data);
            Open();

            Assert.IsType<CompletedSheet>(Active);
            Assert.Equal(3, bus.Levels[0].MaxMission);
            Assert.Equal(0, bus.Levels[1].MaxMission);
            Assert.Equal(1, bus.ActiveLevel);
            Assert.Equal(0, Data.GetVehicle((int)GameVehicle.Type.Articulated).Levels[1].MaxMission);
            Assert.Equal(-1, Data.GetVehicle((int)GameVehicle.Type.Taxi_City).Levels[1].MaxMission);
            TestGame.Do("wait 6");
            Assert.Equal("12", GameObject.Find("Passengers").GetComponent<UILabel>().text);
            Assert.Equal(1600, Local.XP);
            Assert.True(((CompletedSheet)Active).XP.Unlocked);
            Assert.False(GameObject.Find("Bonus"));
            TestGame.Do("press CompletedSheet.OnNextButton", "wait 7");
            Assert.IsType<CarSelectionSheet>(Active);
            Assert.Equal(400, bus.XP);
        }

        [Fact]
        public void PhotosAreListedNewestFirstAndDeletedWithTheirFile()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            foreach (int n in new[] { 3, 12, 7 }) File.WriteAllText(Path.Combine(Application.persistentDataPath, "PTS_" + n + ".jpg"), "jpg");
            TestGame.Restart();
            Open();
            TestGame.Do("press WelcomSheet.OnPhotosButton", "wait 1");
            WidgetHelper photo = GameObject.Find("Photo1").GetComponent<WidgetHelper>();
            Assert.Equal("1 / 3", ((UILabel)photo.Widgets[0]).text);
            Assert.False(photo.Objects[0].activeSelf);
            Assert.NotNull(photo.GetComponent<UITexture>().mainTexture);
            Assert.DoesNotContain("Exception", TestGame.Log("press PhotosSheet.OnDeletePhoto Delete1", "wait 1"));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "PTS_12.jpg")));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "PTS_7.jpg")));
            Assert.Equal("1 / 2", ((UILabel)photo.Widgets[0]).text);
            TestGame.Do("press PhotosSheet.OnDeletePhoto Delete1");
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "PTS_7.jpg")));
        }

        [Fact]
        public void DoingTheUnlockMissionOpensTheNextLevelOnceAndTheLastMissionStays()
        {
            GameDataProperties data = TestGame.NewGameData();
            VehicleProperties bus = data.GetVehicle(0);
            LevelProperties first = bus.Levels[0], next = bus.Levels[1];
            bus.AdvanceMission();
            Assert.Equal(1, first.ActiveMission);
            Assert.Equal(1, first.MaxMission);
            Assert.Equal(-1, next.MaxMission);
            bus.AdvanceMission();
            bus.AdvanceMission();
            Assert.Equal(0, next.MaxMission);
            Assert.Equal(1, bus.ActiveLevel);
            bus.ActiveLevel = 0;
            bus.AdvanceMission();
            Assert.Equal(3, first.ActiveMission);
            Assert.Equal(3, first.MaxMission);
            Assert.Equal(0, bus.ActiveLevel);
        }

        static string Widget(string field)
        {
            object w = Active.GetType().GetField(field).GetValue(Active);
            return ((UIButton)w).isEnabled ? "enabled" : "disabled";
        }
    }
}
