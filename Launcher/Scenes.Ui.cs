using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using Taldatec.CoAdapt;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.UI;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The screens' building blocks: canvases laid out in screen pixels, UI objects, and the leaf widgets (buttons,
    /// texts, images, fields, sub-panels) that a scene holds and a component only reads, made as blank children named
    /// after the component's fields so that the device reaches them by path.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>A canvas the size of the screen, centred on it: (0, 0) of its children is the screen's centre.</summary>
        private static Transform Canvas(string name)
        {
            var canvas = new GameObject(name, typeof(RectTransform));
            canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            return canvas.transform;
        }

        /// <summary>A UI object under the parent with the component T and any others given.</summary>
        private static T Ui<T>(Transform parent, string name, params Type[] components) where T : Component
        {
            var ui = new GameObject(name, new[] { typeof(RectTransform), typeof(T) }.Concat(components).ToArray());
            ui.transform.SetParent(parent, false);
            return ui.GetComponent<T>();
        }

        /// <summary>
        /// Fills the component's empty serialized widget fields: a UI control, text, image or rectangle becomes a child
        /// named after the field, a GameObject an empty child, a CanvasGroup the one on the component's own object.
        /// </summary>
        private static T Widgets<T>(T component) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(component) == null && Widget(component, field) is object widget)
                    {
                        field.SetValue(component, widget);
                    }
                }
            }
            return component;
        }

        /// <summary>Every button under the roots plays the click sound when it is clicked.</summary>
        private static void ClickSounds(params Transform[] roots)
        {
            FieldInfo clips = typeof(ObjectPlaySound).GetField("_clips2Play", BindingFlags.Instance | BindingFlags.NonPublic);
            object click = Activator.CreateInstance(clips.FieldType.GetGenericArguments()[0]);
            click.GetType().GetField("_clip2Play").SetValue(click, new AudioClip { name = "Click", length = 0.3f });
            click.GetType().GetField("_activationFunction").SetValue(click, ObjectPlaySound.ActivationFunction.OnClick);
            foreach (Button button in roots.SelectMany(root => root.GetComponentsInChildren<Button>(true)))
            {
                ((IList)clips.GetValue(button.gameObject.AddComponent<ObjectPlaySound>())).Add(click);
            }
        }

        private static object Widget(Component owner, FieldInfo field)
        {
            Type type = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
            if (type == typeof(CanvasGroup))
            {
                return owner.GetComponent<CanvasGroup>() ?? owner.gameObject.AddComponent<CanvasGroup>();
            }
            if (type == typeof(GameObject) || type == typeof(RectTransform))
            {
                RectTransform child = Ui<RectTransform>(owner.transform, field.Name);
                return type == typeof(GameObject) ? child.gameObject : child;
            }
            bool widget = typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                && (type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro" || type == typeof(TranslationTextElementScript));
            return widget ? Ui<RectTransform>(owner.transform, field.Name, type).GetComponent(type) : null;
        }
    }
}
