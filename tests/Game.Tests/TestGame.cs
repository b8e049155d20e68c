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
            Application.persistentDataPath = NewFolder();
            if (Example.Scenes.Server != null) Example.Scenes.Server.Dispose();
            Example.Scenes.Server = Example.Scenes.NewServer();
            Restart();
        }

        static string NewFolder() { return Path.Combine(Path.GetTempPath(), "pts-tests", Guid.NewGuid().ToString("N")); }

        /// <summary>A later start of the game that finds the saves of the earlier ones.</summary>
        public static void Restart()
        {
            string saves = Application.persistentDataPath;
            Application.persistentDataPath = NewFolder();
            if (Directory.Exists(saves))
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                foreach (string f in Directory.GetFiles(saves)) File.Copy(f, Path.Combine(Application.persistentDataPath, Path.GetFileName(f)));
            }
            Example.Program.Reset();
        }

        /// <summary>Loads the menu, as the LevelLoader would, and lets it open.</summary>
        public static void Open()
        {
            PlayerLoop.Load("Menu");
            PlayerLoop.Run(1f);
        }

        public static MenuSheet Active { get { return UnityEngine.Object.FindObjectOfType<MenuSheetManager>().ActiveSheet; } }
        public static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
        public static GameDataProperties Data { get { return UnityEngine.Object.FindObjectOfType<GameDataProperties>(); } }
        public static string Notice { get { return UnityEngine.Object.FindObjectOfType<SSNotification>()._label.text; } }

        /// <summary>A second LocalPlayer, as a later start of the game would make.</summary>
        public static LocalPlayer NewLocalPlayer()
        {
            return (LocalPlayer)Activator.CreateInstance(typeof(LocalPlayer), true);
        }

        /// <summary>Runs typed commands as the example reads them.</summary>
        public static void Do(params string[] commands)
        {
            foreach (string c in commands) Example.Program.Command(c);
        }

        /// <summary>What the game logs (the stand-ins log opened URLs and quitting) while the commands run.</summary>
        public static string Log(params string[] commands)
        {
            TextWriter before = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try { Do(commands); }
            finally { Console.SetError(before); }
            return log.ToString();
        }

        /// <summary>Saves the profile for a drive (10 XP, the automatic gearbox, that input; every mission of the
        /// chosen vehicle's levels open, or only what a new player has, at that time of day) and starts the game
        /// again on the menu.</summary>
        public static void Ready(InputMode input = InputMode.eAxis, int dayTime = 1, bool open = true)
        {
            Local.XP = 10;
            Local.Gearbox = GearboxType.eAutomatic;
            Local.InputMode = input;
            foreach (LevelProperties l in Data.GetVehicle(Local.VehicleID).Levels)
            {
                if (open) l.MaxMission = 3;
                l.DayTime = dayTime;
            }
            Local.Save(Data);
            Restart();
            Open();
        }

        /// <summary>From the menu's start into that mission of the K-th level (from 0) of the vehicle on the Cars sheet.</summary>
        public static void Go(int level, int mission, string wait = "wait 3")
        {
            Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnNextButton", "wait 1",
                "press UICenterOnChild.CenterOn Level(Clone)[" + level + "]", "set Mission" + (mission + 1) + "[" + level + "] true", "press MissionsSheet.OnNextButton", wait);
        }

        /// <summary>Steers the player's bus to that point on the ground, at up to that speed, with the sliders
        /// (the profile's input must be eAxis): the wheel turns with the heading still to make.</summary>
        public static void DriveTo(float x, float z, float kmh)
        {
            Do("hold Steering", "hold Pedal");
            for (int i = 0; i < 900; i++)
            {
                PTSInputManager bus = UnityEngine.Object.FindObjectOfType<PTSInputManager>();
                if (bus == null || GameObject.Find("Steering") == null) return;
                Vector3 to = new Vector3(x, 0f, z) - bus.transform.position;
                to.y = 0f;
                if (to.magnitude < 3f) break;
                float d = ((Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg - bus.transform.eulerAngles.y) % 360f + 540f) % 360f - 180f;
                float v = bus.drivetrain.FakeVeloKmh;
                Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "set Steering {0:0.00}", 0.5f + Mathf.Clamp(d / 40f, -0.5f, 0.5f)));
                if (GameObject.Find("Pedal") == null) return;
                Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "set Pedal {0:0.00}", v < kmh ? 0.85f : v > kmh + 5f ? 0.35f : 0.5f), "wait 0.1");
            }
            Do("set Steering 0.5", "set Pedal 0.5");
        }

        /// <summary>Brakes gently until the bus stands.</summary>
        public static void Halt()
        {
            Do("hold Pedal", "set Steering 0.5");
            while (UnityEngine.Object.FindObjectOfType<PTSInputManager>().drivetrain.velo > 0.05f) Do("set Pedal 0.2", "wait 0.1");
            Do("set Pedal 0.5", "release Pedal", "release Steering");
        }

        public static GameDataProperties NewGameData()
        {
            return UnityEngine.Object.Instantiate(Example.Scenes.GameData()).GetComponent<GameDataProperties>();
        }
    }
}
