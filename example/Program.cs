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
            PlayerLoop.Load("Intro");
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    Run(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
                }
            }
        }

        static void Run(string[] w)
        {
            switch (w[0])
            {
                case "wait":
                    PlayerLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                case "press":
                    Press(w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null);
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    PlayerLoop.Frame();
                    break;
                case "axis":
                    float v = float.Parse(w[2], CultureInfo.InvariantCulture);
                    if (w[1] == "tilt") Input.acceleration = new Vector3(v, 0f, 0f);
                    else Input.SetAxis(w[1], v);
                    break;
                default:
                    Console.WriteLine("unknown command: " + w[0] + " (wait, show, press, key, axis, quit)");
                    break;
            }
        }

        static void Show()
        {
            Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            foreach (UILabel l in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (l.text.Length > 0) Console.WriteLine("label: " + l.text.Replace("\n", " | "));
            }
        }

        static Type FindType(string name)
        {
            Type t = typeof(LocalPlayer).Assembly.GetType(name) ?? typeof(UILabel).Assembly.GetType(name);
            if (t == null) throw new ArgumentException("no type " + name);
            return t;
        }

        static Component Active(Type t)
        {
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                if (t.IsInstanceOfType(c)) return c;
            }
            throw new ArgumentException("no active " + t.Name);
        }

        static void Press(string target, string arg)
        {
            string[] parts = target.Split('.');
            Component c = Active(FindType(parts[0]));
            MethodInfo m = c.GetType().GetMethods().First(x => x.Name == parts[1] && x.GetParameters().Length == (arg == null ? 0 : 1));
            object[] args = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            m.Invoke(c, args);
            PlayerLoop.Frame();
        }
    }
}
