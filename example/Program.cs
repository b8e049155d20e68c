// Starts the game at its first scene and plays Unity's part: runs frames and reads typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Application.persistentDataPath = Environment.GetEnvironmentVariable("PTS_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pts-example");
            Scenes.Register();
            Scenes.Server = Scenes.NewServer();
            PlayerLoop.Load("Intro");
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!Command(line)) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
                }
            }
        }

        /// <summary>Runs one typed command; false for quit.</summary>
        public static bool Command(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return true;
            switch (w[0])
            {
                case "quit":
                    return false;
                case "wait":
                    PlayerLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                case "press":
                    Press(w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null);
                    break;
                case "set":
                    // a value in double quotes may hold spaces
                    string[] q = line.Split('"');
                    if (q.Length > 2) Set(w[1], q[1], q[2].Trim().Length > 0 ? q[2].Trim() : null);
                    else Set(w[1], w[2], w.Length > 3 ? w[3] : null);
                    break;
                case "restart":
                    // a later start of the game; "fresh" starts on another device: a new, empty data folder
                    if (w.Length > 1 && w[1] == "fresh") Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pts-example-" + Guid.NewGuid().ToString("N"));
                    Reset();
                    PlayerLoop.Load("Intro");
                    break;
                case "scroll":
                    // a drag: the panel's clip moves down the list by that much, as a finger would move it
                    UIPanel panel = Find(w[1]).GetComponent<UIPanel>();
                    panel.clipOffset = new Vector2(panel.clipOffset.x, panel.clipOffset.y - float.Parse(w[2], CultureInfo.InvariantCulture));
                    if (panel.onClipMove != null) panel.onClipMove(panel);
                    PlayerLoop.Frame();
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    PlayerLoop.Frame();
                    break;
                case "click":
                    // a tap on a HUD button: its onClick runs with NGUI's current button set
                    UIButton.current = Find(w[1]).GetComponent<UIButton>();
                    EventDelegate.Execute(UIButton.current.onClick);
                    UIButton.current = null;
                    PlayerLoop.Frame();
                    break;
                case "hold":
                case "release":
                    // a finger down on (or up from) a pedal, steering or horn button
                    UIEventListener.Get(Find(w[1])).Press(w[0] == "hold");
                    PlayerLoop.Frame();
                    break;
                case "gamepad":
                    // a game controller plugged in (its name), or "none"
                    Input.joysticks = w[1] == "none" ? new string[0] : new[] { w[1] };
                    break;
                case "button":
                    // a controller button pressed for a frame, then let go
                    Input.PressButton(w[1], true);
                    PlayerLoop.Frame();
                    Input.PressButton(w[1], false);
                    PlayerLoop.Frame();
                    break;
                case "axis":
                    float v = float.Parse(w[2], CultureInfo.InvariantCulture);
                    if (w[1] == "tilt") Input.acceleration = new Vector3(v, 0f, 0f);
                    else Input.SetAxis(w[1], v);
                    break;
                default:
                    Console.WriteLine("unknown command: " + w[0] + " (wait, show, press, set, click, hold, release, scroll, key, axis, gamepad, button, restart, quit)");
                    break;
            }
            return true;
        }

        /// <summary>What ends with the game's process: its objects, scenes and singletons. The server stays.</summary>
        public static void Reset()
        {
            Application.quitRequested = false;
            PlayerLoop.Clear();
            Scenes.Register();
            Time.timeScale = 1f;
            foreach (Type t in new[] { typeof(LocalPlayer), typeof(AchievementManager), typeof(IAPManager), typeof(UIHelper) })
                t.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PTSGlobals.BillerReady = false;
            typeof(WelcomSheet).GetField("gbFirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        static void Show()
        {
            Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            MenuSheetManager menu = UnityEngine.Object.FindObjectOfType<MenuSheetManager>();
            MenuSheet sheet = menu != null ? menu.ActiveSheet : null;
            if (sheet != null) Console.WriteLine("sheet: " + sheet.name);
            foreach (UILabel l in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (l.enabled && l.text.Length > 0 && l.GetComponentInParent<SSNotification>() == null) Console.WriteLine("label: " + l.text.Replace("\n", " | "));
            }
            if (sheet != null)
            {
                var named = new System.Collections.Generic.HashSet<object>();
                foreach (FieldInfo f in sheet.GetType().GetFields())
                {
                    object v = f.GetValue(sheet);
                    if (v is Array a)
                    {
                        for (int i = 0; i < a.Length; i++) Widget(f.Name + "[" + i + "]", a.GetValue(i), named);
                    }
                    else Widget(f.Name, v, named);
                }
                foreach (Component c in sheet.GetComponentsInChildren<Component>())
                {
                    if (!named.Contains(c) && !(c is UIButton)) Widget(c.name, c, named);
                }
            }
            BusGameManager level = UnityEngine.Object.FindObjectOfType<BusGameManager>();
            Drivetrain dt = level != null && level.LocalVehicle != null ? level.LocalVehicle.GetComponent<Drivetrain>() : null;
            if (dt != null)
            {
                string gear = dt.gear == dt.firstReverse ? "R" : dt.gear == dt.neutral ? "N" : (dt.gear - dt.first + 1).ToString();
                Vector3 p = dt.transform.position;
                TurnSignals ts = dt.GetComponent<TurnSignals>();
                string signals = ts == null ? "none" : ts.Hazards ? "hazards" : ts.Left ? "left" : ts.Right ? "right" : "off";
                BusInputManager bim = dt.GetComponent<BusInputManager>();
                string doors = bim != null && bim.DoorsAnimator != null && bim.DoorsAnimator.GetBool("OpenDoors") ? "open" : "closed";
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "vehicle: {0} speed {1:0} km/h, gear {2}, engine {3}, signals {4}, doors {5}, at ({6:0.0}, {7:0.0}, {8:0.0}) heading {9:0}",
                    level.GameData.GetVehicle(level.Local.VehicleID).Name, dt.FakeVeloKmh, gear, dt.rpm >= dt.minRPM ? "on" : "off", signals, doors, p.x, p.y, p.z, dt.transform.eulerAngles.y));
                if (bim != null)
                {
                    foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                    {
                        TaxiStopArea stand = t.GetComponent<TaxiStopArea>();
                        TaxiInputManager taxi = bim as TaxiInputManager;
                        if (stand != null && taxi != null && (Transform)typeof(TaxiInputManager).GetField("_taxiDestination", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(taxi) == stand.SpawnPoint)
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "route: next taxi {0}, {1:0} m", bim.GetComponentsInChildren<NPCMovement>().Length == 0 ? "client" : "drop-off", (stand.SpawnPoint.position - p).magnitude));
                        BusStopTriggerArea stop = t.GetComponent<BusStopTriggerArea>();
                        if (stop != null && stop.StopEffect.activeSelf || t.name == "Finish(Clone)")
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "route: next {0}, {1:0} m", stop != null ? "stop " + stop.name : "finish", (t.position - p).magnitude));
                        if (t.name.StartsWith("Arrow") && t.name.EndsWith("(Clone)")) Console.WriteLine("route: turn " + t.name.Substring(5, t.name.Length - 12).ToLowerInvariant());
                    }
                    Console.WriteLine("passengers: " + bim.GetComponentsInChildren<NPCMovement>().Length + " aboard, score " + bim.Score);
                    foreach (LCDText lcd in bim.GetComponentsInChildren<LCDText>()) Console.WriteLine("lcd: " + lcd.name + " " + lcd._text);
                    foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                    {
                        // the race's next gate: the one active on the track, or the city's checkpoints of this race
                        IWCheckpoint iwc = t.GetComponent<IWCheckpoint>();
                        if (t.GetComponent<Checkpoint>() != null || iwc != null && iwc.RaceNumber == level.RaceNumber && level.GetGameMode() == GameMode.eRace)
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "race: checkpoint {0}{1}, {2:0} m", iwc != null ? iwc.Order.ToString() : t.name, iwc != null && iwc.Finish ? " (finish)" : "", (t.position - p).magnitude));
                    }
                    Dragrace drag = bim.GetComponent<Dragrace>();
                    if (drag != null && drag.AccelerationTime > 0f)
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "drag: 0-{0:0} km/h in {1:0.0} s", drag.TargetSpeed, drag.AccelerationTime));
                }
            }
            foreach (Tag mark in UnityEngine.Object.FindObjectsOfType<Tag>())
            {
                // the route maker's marks on the map: the cells offered, and the route's cells
                if (mark.ObjectValue is CellRouteData cell && mark.GetComponent<UIButton>() != null)
                    Console.WriteLine("routemaker: " + mark.name.Replace("(Clone)", "") + " " + cell.X + "_" + cell.Y + (cell.Stop ? " (stop)" : ""));
            }
            if (TrafficSystem.Instance() != null)
                Console.WriteLine("traffic: " + UnityEngine.Object.FindObjectsOfType<TrafficLogic>().Length + " cars");
            TrafficLight[] lights = UnityEngine.Object.FindObjectsOfType<TrafficLight>();
            if (lights.Length > 0)
                Console.WriteLine("lights: " + string.Join(", ", lights.Select(l => l.name + " " + (l.RedLight.activeSelf ? "red" : l.YellowLight.activeSelf ? "yellow" : l.GreenLight.activeSelf ? "green" : "off"))));
            if (IWManager.Instance != null)
            {
                var keys = IWCell.Visible.Select(c => c.GetKey()).OrderBy(k => k);
                Console.WriteLine("city: cells " + string.Join(", ", keys) + "; player in " + (IWPlayer.Instance != null && IWPlayer.Instance.Cell != null ? IWPlayer.Instance.Cell.GetKey() : "none")
                    + "; walkers " + UnityEngine.Object.FindObjectsOfType<IWNPCMovement>().Length);
            }
            if (IWClimate.Instance != null)
            {
                IWClimate sky = IWClimate.Instance;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "climate: time {0:0.00} ({1}), sun {2:0.00}, weather {3}", sky.TimeOfDay, sky.Night ? "night" : "day",
                    sky.SunLight.enabled ? sky.SunLight.intensity : 0f, sky.Snow ? "snow" : GameObject.Find("InsideDrops") != null || GameObject.Find("OutsideDrops") != null ? "rain" : "clear"));
            }
            foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
            {
                // a lit HUD button: a signal, the hazards, an open door, the handbrake or headlights
                UIWidget w = b.GetComponent<UIWidget>();
                UILabel l = b.GetComponentInChildren<UILabel>();
                Color c = w != null && !Same(w.color, Color.white) ? w.color : !Same(b.defaultColor, Color.white) ? b.defaultColor : l != null && !Same(l.color, Color.white) && l.text != "" ? l.color : Color.white;
                if (!Same(c, Color.white)) Console.WriteLine("hud: " + b.name + " " + ColorName(c));
            }
            foreach (SSNotification n in UnityEngine.Object.FindObjectsOfType<SSNotification>())
            {
                if (n._label.text.Length > 0) Console.WriteLine("notice: " + n._label.text);
            }
        }

        static bool Same(Color a, Color b) { return Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b) < 0.01f; }

        static string ColorName(Color c)
        {
            return Same(c, Color.red) ? "red" : Same(c, Color.green) ? "green" : Same(c, Color.blue) ? "blue" : Same(c, new Color(1f, 0.6f, 0f)) ? "orange" : "lit";
        }

        static void Widget(string name, object w, System.Collections.Generic.HashSet<object> named)
        {
            object v = w is UIToggle t ? t.value : w is UIProgressBar p ? p.value : w is UIInput i ? i.value
                : w is UIButton b && b.GetComponent<UIToggle>() == null ? (b.isEnabled ? "enabled" : "disabled") : null;
            if (v != null && named.Add(w) && ((Component)w).gameObject.activeInHierarchy)
                Console.WriteLine("widget: " + name + " = " + string.Format(CultureInfo.InvariantCulture, "{0}", v));
        }

        static void Set(string target, string value, string method)
        {
            string[] parts = target.Split('.', '[', ']');
            Component c = null;
            object w;
            if (!target.Contains('.'))
            {
                GameObject go = Find(target);
                w = (object)go.GetComponent<UIToggle>() ?? (object)go.GetComponent<UIProgressBar>() ?? go.GetComponent<UIInput>();
                UIButton button = go.GetComponent<UIButton>();
                if (button != null && !button.isEnabled) throw new ArgumentException(target + " is disabled");
            }
            else
            {
                c = Active(FindType(parts[0]));
                w = c.GetType().GetField(parts[1]).GetValue(c);
                if (parts.Length > 2) w = ((Array)w).GetValue(int.Parse(parts[2]));
            }
            if (w is UIToggle t)
            {
                t.value = bool.Parse(value);
                UIToggle.current = t;
            }
            else if (w is UIProgressBar p)
            {
                p.value = float.Parse(value, CultureInfo.InvariantCulture);
                UIProgressBar.current = p;
            }
            else if (w is UIInput i)
            {
                i.value = value;
                UIInput.current = i;
            }
            else throw new ArgumentException(target + " is no toggle, slider or input");
            if (method != null)
            {
                if (method.Contains('.')) c = Active(FindType(method.Split('.')[0]));
                c.GetType().GetMethod(method.Split('.').Last()).Invoke(c, null);
            }
            UIToggle.current = null;
            UIProgressBar.current = null;
            UIInput.current = null;
            PlayerLoop.Frame();
        }

        static Type FindType(string name)
        {
            Type t = typeof(LocalPlayer).Assembly.GetType(name) ?? typeof(UILabel).Assembly.GetType(name);
            if (t == null) throw new ArgumentException("no type " + name);
            return t;
        }

        /// <summary>The active component of that type; of the menu's sheets, only the one on screen.</summary>
        static Component Active(Type t)
        {
            MenuSheetManager menu = UnityEngine.Object.FindObjectOfType<MenuSheetManager>();
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                if (t.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled) && !(c is MenuSheet && c != menu.ActiveSheet)) return c;
            }
            throw new ArgumentException("no active " + t.Name);
        }

        /// <summary>The active object of that name; NAME[K] is the K-th of several (from 0).</summary>
        static GameObject Find(string name)
        {
            string[] parts = name.Split('[', ']');
            int k = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == parts[0]).Skip(k).FirstOrDefault();
            if (go == null) throw new ArgumentException("no active object " + name);
            return go;
        }

        static void Press(string target, string arg)
        {
            string[] parts = target.Split('.');
            Type t = FindType(parts[0]);
            MethodInfo m = t.GetMethods().FirstOrDefault(x => x.Name == parts[1] && x.GetParameters().Length == 1 && arg != null)
                ?? t.GetMethods().First(x => x.Name == parts[1] && x.GetParameters().Length == 0);
            object[] args = null;
            Component c = null;
            if (m.GetParameters().Length > 0)
            {
                Type type = m.GetParameters()[0].ParameterType;
                args = new[] { typeof(Component).IsAssignableFrom(type) ? Find(arg).GetComponent(type) : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture) };
            }
            else if (arg != null)
            {
                // ARG names the button that was clicked: its own component of that type, else the active one.
                GameObject button = Find(arg);
                UIButton.current = button.GetComponent<UIButton>();
                for (Transform p = button.transform; p != null && c == null; p = p.parent) c = p.GetComponent(t);
            }
            m.Invoke(c ?? Active(t), args);
            UIButton.current = null;
            PlayerLoop.Frame();
        }
    }
}
