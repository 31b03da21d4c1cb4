using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The input device and the screen: one input event a line, and the screen printed as text on request.
    /// </summary>
    public static class Device
    {
        public static void Run(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            switch (words[0])
            {
                case "wait":
                    Engine.Step(words.Length > 1 && int.TryParse(words[1], out int frames) ? frames : 1);
                    break;
                case "screen":
                    PrintScreen(output);
                    break;
                case "mouse":
                    string[] xy = words[1].Split(' ');
                    Input.SetMousePosition(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
                    break;
                case "press":
                    Input.Press(Key(words[1]));
                    break;
                case "release":
                    Input.Release(Key(words[1]));
                    break;
                case "scroll":
                    Input.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine($"unknown input: {line}");
                    break;
            }
        }

        /// <summary>A mouse button by its number (0 left, 1 right, 2 middle), else a key by its name.</summary>
        private static KeyCode Key(string name)
        {
            return int.TryParse(name, out int button) ? KeyCode.Mouse0 + button : Enum.Parse<KeyCode>(name, true);
        }

        /// <summary>Prints the active objects, each with its components and what they show.</summary>
        public static void PrintScreen(TextWriter output)
        {
            foreach (GameObject root in Engine.RootObjects().Where(g => g.activeInHierarchy))
            {
                Print(root.transform, 0, output);
            }
        }

        private static void Print(Transform t, int depth, TextWriter output)
        {
            var components = t.GetComponents<Component>().Where(c => !(c is Transform)).Select(Describe);
            output.WriteLine($"{new string(' ', depth * 2)}{t.name}: {string.Join(", ", components)}");
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf)
                {
                    Print(child, depth + 1, output);
                }
            }
        }

        private static string Describe(Component component)
        {
            string description = component.GetType().Name;
            foreach (string member in new[] { "text", "value", "isOn" })
            {
                PropertyInfo property = component.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    description += $" {member}=\"{property.GetValue(component)}\"";
                }
            }
            return description;
        }
    }
}
