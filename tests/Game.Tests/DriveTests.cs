using System.IO;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class DriveTests
    {
        public DriveTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
        }

        /// <summary>From the menu into the Training level's first mission, its route, with this gearbox and input.</summary>
        static BusInputManager Drive(GearboxType gearbox, InputMode input = InputMode.eButtons)
        {
            Local.XP = 10;
            Local.Gearbox = gearbox;
            Local.InputMode = input;
            Local.Save(Data);
            TestGame.Restart();
            Open();
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnNextButton", "wait 1", "press MissionsSheet.OnNextButton", "wait 3");
            return Object.FindObjectOfType<BusInputManager>();
        }

        static Drivetrain Car { get { return Object.FindObjectOfType<Drivetrain>(); } }

        static void Touches(params Touch[] touches)
        {
            Input.touches = touches;
            TestGame.Do("wait 0.03");
            Input.touches = new Touch[0];
        }

        static string Gear
        {
            get
            {
                Drivetrain d = Car;
                return d.gear == d.firstReverse ? "R" : d.gear == d.neutral ? "N" : (d.gear - d.first + 1).ToString();
            }
        }

        [Fact]
        public void TheLevelStartsWithTheChosenBusAtTheSpawnPointAndTheProfilesInput()
        {
            BusInputManager bus = Drive(GearboxType.eAutomatic, InputMode.eAxis);
            Assert.Equal("TrainingTrack", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("City Bus prefab(Clone)", bus.name);
            Assert.Equal(-4f, bus.transform.position.z, 1);
            Assert.True(GameObject.Find("AxisInput"));
            Assert.False(GameObject.Find("ButtonInput"));

            Input.joysticks = new[] { "Gamepad" };
            try
            {
                Local.LCDLong = "LINE 5";
                BusInputManager pad = Drive(GearboxType.eManual);
                Assert.True(Object.FindObjectOfType<BusGameManager>().IsGamepad());
                Assert.False(GameObject.Find("AxisInput"));
                Assert.Equal("LINE 5", pad.GetComponentInChildren<LCDText>()._text);
                TestGame.Do("button Doors");
                Assert.True(pad.DoorsAnimator.GetBool("OpenDoors"));
                TestGame.Do("button Doors", "button DirLeft", "axis ThrottleAxis 1", "wait 2");
                Assert.True(pad.GetComponent<TurnSignals>().Left);
                Assert.True(Car.FakeVeloKmh > 5f);
            }
            finally
            {
                Input.joysticks = new string[0];
                Input.SetAxis("ThrottleAxis", 0f);
            }
        }

        [Fact]
        public void PedalsAndSteeringDriveAndAStoppedEngineDoesNot()
        {
            BusInputManager bus = Drive(GearboxType.eAutomatic);
            TestGame.Do("hold EngineStartStop", "release EngineStartStop", "wait 1");
            Assert.True(Car.rpm < Car.minRPM);
            Assert.Equal("START", GameObject.Find("EngineStartStop").GetComponentInChildren<UILabel>().text);
            TestGame.Do("hold Accelerator", "wait 2", "release Accelerator");
            Assert.Equal(-4f, bus.transform.position.z, 1);
            TestGame.Do("hold EngineStartStop", "wait 0.2", "release EngineStartStop");
            Assert.False(Car.rpm < Car.minRPM);

            TestGame.Do("hold Accelerator", "wait 3");
            Assert.InRange(Car.FakeVeloKmh, 20f, 60f);
            Assert.NotEqual("1", Gear);
            TestGame.Do("hold SteerRight", "wait 2", "release SteerRight", "release Accelerator", "hold Brake", "wait 2");
            Assert.InRange(bus.transform.eulerAngles.y, 10f, 180f);
            Assert.InRange(Car.FakeVeloKmh, 0f, 10f);
            TestGame.Do("wait 2");
            Assert.Equal("R", Gear);
            Assert.True(Car.Speed < -1f);
        }

        [Fact]
        public void TheGearboxesChangeGearAsTheirTypeAllows()
        {
            Drive(GearboxType.eSemiAutomatic);
            TestGame.Do("click Reverse", "hold Accelerator", "wait 1");
            Assert.Equal("R", Gear);
            TestGame.Do("click Drive", "wait 0.2");
            Assert.Equal("R", Gear);
            TestGame.Do("release Accelerator", "hold Brake", "wait 2", "release Brake", "click Drive", "hold Accelerator", "wait 4");
            Assert.Contains(Gear, new[] { "2", "3" });

            Drive(GearboxType.eManual);
            TestGame.Do("hold Accelerator", "wait 2", "click Gear3", "wait 0.2");
            Assert.Equal("3", Gear);
            TestGame.Do("click GearR", "wait 0.2");
            Assert.Equal("3", Gear);
            TestGame.Do("wait 3");
            Assert.Equal("3", Gear);
        }

        [Fact]
        public void DoorsHornSignalsHazardsHandbrakeAndHeadlightsActAndShow()
        {
            BusInputManager bus = Drive(GearboxType.eAutomatic);
            TurnSignals signals = bus.GetComponent<TurnSignals>();
            TestGame.Do("click Doors");
            Assert.True(bus.DoorsAnimator.GetBool("OpenDoors"));
            Assert.Equal(Color.red, GameObject.Find("Doors").GetComponent<UIButton>().defaultColor);
            TestGame.Do("click Doors", "hold Horn");
            Assert.True(bus.HornAudio.isPlaying);
            TestGame.Do("release Horn", "click DirLeft", "wait 0.5");
            Assert.True(signals.Left);
            TestGame.Do("click Hazards", "wait 0.7");
            Assert.True(signals.Hazards && signals.Left && signals.Right);
            TestGame.Do("click Hazards", "click HandBrake", "click Headlights");
            Assert.False(signals.Left || signals.Right);
            Assert.Equal(Color.red, GameObject.Find("HandBrake").GetComponentInChildren<UILabel>().color);
            Assert.True(bus.Headlamps[0].activeSelf);

            TestGame.Do("click HandBrake", "hold Accelerator", "wait 2");
            Assert.False(GameObject.Find("HandBrake"));
        }

        [Fact]
        public void TheSignalBlinksAndCancelsWhenTheWheelComesBack()
        {
            BusInputManager bus = Drive(GearboxType.eAutomatic);
            TurnSignals signals = bus.GetComponent<TurnSignals>();
            TestGame.Do("hold Accelerator", "click DirRight", "wait 0.2");
            UISprite lamp = GameObject.Find("DirRight").GetComponent<UISprite>();
            bool seenOn = false, seenOff = false;
            for (int i = 0; i < 30; i++)
            {
                TestGame.Do("wait 0.05");
                seenOn |= lamp.color == Color.green;
                seenOff |= lamp.color == Color.white;
            }
            Assert.True(seenOn && seenOff);
            TestGame.Do("hold SteerRight", "wait 1", "release SteerRight", "wait 2");
            Assert.False(signals.Right);
            // switched off by hand in the turn and on again, it stays on
            TestGame.Do("click DirRight", "hold SteerRight", "wait 1", "click DirRight", "click DirRight", "wait 0.5");
            Assert.True(signals.Right);
        }

        [Fact]
        public void CamerasSwitchInTurnAndTheSeatIsKeptForTheNextDrive()
        {
            BusInputManager bus = Drive(GearboxType.eAutomatic);
            UILabel name = GameObject.Find("CameraName").GetComponent<UILabel>();
            Assert.Equal("1", name.text);
            // a finger orbits the camera while another lifts; a cancelled orbit lets a new one start
            Transform cam = Camera.main.transform;
            foreach (int finger in new[] { 0, 2 })
            {
                Vector3 look = cam.forward;
                Touches(new Touch { fingerId = finger, position = new Vector2(640f, 400f), phase = TouchPhase.Began });
                Touches(new Touch { fingerId = finger, position = new Vector2(640f, 400f), phase = TouchPhase.Stationary },
                    new Touch { fingerId = 1, position = new Vector2(100f, 100f), phase = TouchPhase.Ended });
                Touches(new Touch { fingerId = finger, position = new Vector2(840f, 400f), phase = TouchPhase.Moved });
                TestGame.Do("wait 0.5");
                Assert.True(Vector3.Angle(look, cam.forward) > 5f);
                Touches(new Touch { fingerId = finger, position = new Vector2(840f, 400f), phase = TouchPhase.Canceled });
                TestGame.Do("wait 4");
            }
            TestGame.Do("click DriverCamera");
            Assert.Equal("2", name.text);
            Assert.True(Camera.main.GetComponent<CameraFreeView>().enabled);
            TestGame.Do("click DriverCamera", "click DriverCamera");
            Assert.Equal("1", name.text);

            TestGame.Do("key Escape", "click AdjustSeat", "wait 1", "set SeatUpDown 0.9", "click SeatContinue", "wait 1");
            Assert.Equal(0.9f, Data.GetVehicle(0).SeatPos[0]);
            TestGame.Do("key Escape", "click QuitYes", "wait 3");
            TestGame.Restart();
            Open();
            Assert.Equal(0.9f, Data.GetVehicle(0).SeatPos[0]);
        }

        [Fact]
        public void EscapeAsksToQuitAndAPhotoIsSavedForThePhotosSheet()
        {
            Drive(GearboxType.eAutomatic);
            TestGame.Do("key Escape");
            Assert.True(GameObject.Find("QuitConfirm"));
            Assert.Equal(0f, Time.timeScale);
            TestGame.Do("click QuitNo");
            Assert.Equal(1f, Time.timeScale);
            TestGame.Do("key Escape", "click PausePhoto", "wait 1");
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "PTS_0.jpg")));
            Assert.Equal("Photo saved!", Notice);

            TestGame.Do("click QuitYes", "wait 3");
            Assert.IsType<WelcomSheet>(Active);
            TestGame.Restart();
            Open();
            TestGame.Do("press WelcomSheet.OnPhotosButton", "wait 1");
            Assert.True(GameObject.Find("Photo1"));
        }
    }
}
