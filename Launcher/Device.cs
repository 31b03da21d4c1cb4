using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The input device and the screen: one input event a line, and the screen printed as text on request.
    /// The UI is laid out in screen pixels: an object's screen point is its position's x and y. An object is named by
    /// its path as the screen prints it ("Canvas/MainOptions/_newGameButton"); "name[i]" picks the i-th of same-named siblings.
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
            // As Unity's event system, an error in what an input sets off is logged and the game goes on.
            try
            {
                switch (words[0])
                {
                    case "wait":
                        Wait(words.Length > 1 && int.TryParse(words[1], out int frames) ? frames : 1);
                        break;
                    case "screen":
                        PrintScreen(output);
                        break;
                    case "mouse":
                        string[] xy = words[1].Split(' ');
                        EventSystem.current?.SetPointerOver(null);
                        Input.SetMousePosition(new Vector2(Number(xy[0]), Number(xy[1])));
                        break;
                    case "click":
                        Click(words[1], output);
                        break;
                    case "type":
                        string[] typed = words[1].Split(' ', 2);
                        Type(typed[0], typed.Length > 1 ? typed[1] : "", output);
                        break;
                    case "select":
                        string[] chosen = words[1].Split(' ', 2);
                        Select(chosen[0], chosen[1], output);
                        break;
                    case "drag":
                        string[] dragged = words[1].Split(' ');
                        Drag(dragged[0], new Vector2(Number(dragged[1]), Number(dragged[2])), output);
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
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Frames at the game's frame rate: what runs beside the frame loop (a download) goes on meanwhile.</summary>
        private static void Wait(int frames)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 1; i <= frames && !Engine.QuitRequested; i++)
            {
                Engine.Step();
                int ahead = (int)(i * Engine.FrameTime * 1000f - clock.ElapsedMilliseconds);
                if (ahead > 0)
                {
                    System.Threading.Thread.Sleep(ahead);
                }
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>A click of the left button on the object: the pointer enters it, presses, releases and clicks.</summary>
        private static void Click(string path, TextWriter output)
        {
            GameObject target = Usable(path, output);
            if (target != null)
            {
                PointerEventData pointer = PointAt(target);
                Send<IPointerDownHandler>(target, h => h.OnPointerDown(pointer));
                Send<IPointerUpHandler>(target, h => h.OnPointerUp(pointer));
                Send<IPointerClickHandler>(target, h => h.OnPointerClick(pointer));
            }
        }

        /// <summary>Typing into an input field: it is selected, its text replaced, and Enter submits it.</summary>
        private static void Type(string path, string text, TextWriter output)
        {
            TMP_InputField field = Usable(path, output)?.GetComponent<TMP_InputField>();
            if (field == null)
            {
                output.WriteLine($"cannot type into {path}");
                return;
            }
            PointAt(field.gameObject);
            EventSystem.current?.SetSelectedGameObject(field.gameObject);
            field.text = text;
            field.onSubmit.Invoke(field.text);
        }

        /// <summary>A choice: a dropdown's option (by its text or number) or a slider's value.</summary>
        private static void Select(string path, string option, TextWriter output)
        {
            GameObject target = Usable(path, output);
            if (target == null)
            {
                return;
            }
            PointAt(target);
            if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                int index = dropdown.options.FindIndex(o => o.text == option);
                dropdown.value = index >= 0 ? index : int.Parse(option, CultureInfo.InvariantCulture);
            }
            else if (target.GetComponent<Slider>() is Slider slider)
            {
                slider.value = Number(option);
            }
            else
            {
                output.WriteLine($"nothing to choose on {path}");
            }
        }

        /// <summary>A drag with the left button from the object's screen point to (x, y).</summary>
        private static void Drag(string path, Vector2 to, TextWriter output)
        {
            GameObject target = Usable(path, output);
            if (target == null)
            {
                return;
            }
            PointerEventData pointer = PointAt(target);
            pointer.pressPosition = pointer.position;
            pointer.pointerDrag = target;
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(pointer));
            Send<IInitializePotentialDragHandler>(target, h => h.OnInitializePotentialDrag(pointer));
            pointer.dragging = true;
            Send<IBeginDragHandler>(target, h => h.OnBeginDrag(pointer));
            pointer.delta = to - pointer.position;
            pointer.position = to;
            Input.SetMousePosition(to);
            Send<IDragHandler>(target, h => h.OnDrag(pointer));
            pointer.dragging = false;
            Send<IEndDragHandler>(target, h => h.OnEndDrag(pointer));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(pointer));
        }

        /// <summary>The mouse moves onto the object: the event system sees it under the pointer, which enters it.</summary>
        private static PointerEventData PointAt(GameObject target)
        {
            var position = (Vector2)target.transform.position;
            Input.SetMousePosition(position);
            EventSystem.current?.SetPointerOver(target);
            var pointer = new PointerEventData(EventSystem.current)
            {
                position = position,
                button = PointerEventData.InputButton.Left,
                clickCount = 1,
                pointerEnter = target,
                pointerPress = target,
                pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = position }
            };
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(pointer));
            return pointer;
        }

        /// <summary>As Unity's event system: the first object from the target up that handles the event gets it.</summary>
        private static void Send<T>(GameObject target, Action<T> send)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                T[] handlers = t.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length > 0)
                {
                    foreach (T handler in handlers)
                    {
                        send(handler);
                    }
                    return;
                }
            }
        }

        /// <summary>The object at the path if a player can use it; else null, and the screen says why.</summary>
        private static GameObject Usable(string path, TextWriter output)
        {
            GameObject target = Find(path);
            string reason = target == null ? "is not on the screen"
                : Hidden(target.transform) ? "is hidden"
                : target.GetComponent<Selectable>() is Selectable selectable && !selectable.IsInteractable() ? "cannot be used"
                : null;
            if (reason != null)
            {
                output.WriteLine($"{path} {reason}");
                return null;
            }
            return target;
        }

        /// <summary>The active object at the path, "name[i]" being the i-th active child of that name.</summary>
        public static GameObject Find(string path)
        {
            Transform[] level = Engine.RootObjects().Select(g => g.transform).ToArray();
            Transform found = null;
            foreach (string segment in path.Split('/'))
            {
                int bracket = segment.LastIndexOf('[');
                string name = bracket > 0 && segment.EndsWith("]") ? segment.Substring(0, bracket) : segment;
                int index = bracket > 0 && segment.EndsWith("]") ? int.Parse(segment.Substring(bracket + 1, segment.Length - bracket - 2)) : 0;
                found = level.Where(t => t.gameObject.activeInHierarchy && t.name == name).Skip(index).FirstOrDefault();
                if (found == null)
                {
                    return null;
                }
                level = found.Cast<Transform>().ToArray();
            }
            return found?.gameObject;
        }

        /// <summary>Under a group that is faded out or takes no pointer events.</summary>
        private static bool Hidden(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && (group.alpha <= 0f || !group.blocksRaycasts))
                {
                    return true;
                }
            }
            return false;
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
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f)
            {
                output.WriteLine($"{new string(' ', depth * 2)}{t.name}: hidden");
                return;
            }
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
            if (component is Selectable selectable && !selectable.IsInteractable())
            {
                description += " (cannot be used)";
            }
            return description;
        }
    }
}
