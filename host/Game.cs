using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using Solrovik;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Registers the scenes, prefabs and assets, starts at scene 0 and carries out typed commands.
    /// </summary>
    public sealed class Game
    {
        private readonly TextWriter _output;

        public Game(TextWriter output) => _output = output;

        public void Start()
        {
            Engine.Reset();
            var scenes = new Scenes(new Assets());
            Register(SceneNames.Preload, scenes.Preload);
            Register(SceneNames.MainMenu, scenes.MainMenu);
            Engine.LoadScene(0);
        }

        /// <summary>Carries out one command line; false when it asks to stop.</summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            var rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : string.Empty;
            switch (words[0])
            {
                case "frames":
                    Run(int.Parse(words[1]));
                    break;
                case "seconds":
                    Run((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.STEP));
                    break;
                case "key":
                    Input.SetKey(words[1], words[2] == "down");
                    Run(1);
                    break;
                case "axis":
                    Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                    Run(1);
                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "type":
                    var field = Find(words[1])?.GetComponent<InputField>();
                    field.text = rest;
                    field.onEndEdit.Invoke(field.text);
                    Run(1);
                    break;
                case "set":
                    Set(Find(words[1]), words[2]);
                    Run(1);
                    break;
                case "pointer":
                    foreach (var handler in Find(words[1]).GetComponents<MonoBehaviour>())
                    {
                        if (words[2] == "enter")
                            (handler as IPointerEnterHandler)?.OnPointerEnter(new PointerEventData());
                        else
                            (handler as IPointerExitHandler)?.OnPointerExit(new PointerEventData());
                    }
                    Run(1);
                    break;
                case "show":
                    Show(words[1]);
                    break;
                case "tree":
                    foreach (var root in words.Length > 1 ? new[] { Find(words[1]) } : Engine.Roots().ToArray())
                        Tree(root, 0);
                    break;
                case "quit":
                    return false;
                default:
                    _output.WriteLine($"Unknown command: {words[0]}");
                    break;
            }
            return !Engine.IsQuitting;
        }

        public void Run(int frames)
        {
            for (var i = 0; i < frames && !Engine.IsQuitting; i++)
                Engine.Frame();
        }

        /// <summary>The object at a path of names from a root, active or not.</summary>
        public static GameObject Find(string path)
        {
            var names = path.Split('/', 2);
            return Engine.Roots().Where(r => r.name == names[0])
                .Select(r => names.Length == 1 ? r.transform : r.transform.Find(names[1]))
                .FirstOrDefault(t => t != null)?.gameObject;
        }

        private static void Register(SceneNames scene, Action build) => Engine.RegisterScene((int)scene, scene.ToString(), () =>
        {
            build();
            foreach (var root in Engine.Roots().ToList())
                Build.FillPlaceholders(root);
        });

        private static void Set(GameObject target, string value)
        {
            if (target.TryGetComponent(out Slider slider))
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (target.TryGetComponent(out Toggle toggle))
                toggle.isOn = value == "on";
            else
                target.GetComponent<Dropdown>().value = int.Parse(value);
        }

        private void Click(string path)
        {
            var button = Find(path)?.GetComponent<Button>();
            if (button != null && button.IsActive() && button.interactable)
                button.onClick.Invoke();
            else
                _output.WriteLine($"Nothing to click at {path}");
            Run(1);
        }

        private void Show(string path)
        {
            var target = Find(path);
            if (target == null)
            {
                _output.WriteLine($"Nothing at {path}");
                return;
            }
            _output.WriteLine($"{path} [{(target.activeInHierarchy ? "active" : "inactive")}]");
            foreach (var component in target.GetComponentsInChildren<Component>(true))
            {
                var value = Value(component);
                if (value != null)
                    _output.WriteLine($"  {Path(component.transform, target.transform)}: {value}");
            }
        }

        private static string Value(Component component) => component switch
        {
            Text text => $"\"{text.text}\"" + (text.color == Color.white ? string.Empty : $" {text.color}"),
            Slider slider => $"slider {slider.value.ToString(CultureInfo.InvariantCulture)}",
            Toggle toggle => toggle.isOn ? "on" : "off",
            InputField field => $"field \"{field.text}\"",
            Dropdown dropdown => $"dropdown {dropdown.value}",
            AudioSource audio => $"{audio.clip?.name ?? "no clip"} {(audio.isPlaying ? "playing" : "stopped")} at {audio.time:F1} s, volume {audio.volume:F2}, pitch {audio.pitch}",
            RectTransform rect when rect.localScale != Vector3.one || rect.anchoredPosition != Vector2.zero => $"at {rect.anchoredPosition}, scale {rect.localScale}",
            _ => null
        };

        private static string Path(Transform transform, Transform root)
            => transform == root ? transform.name : Path(transform.parent, root) + "/" + transform.name;

        private void Tree(GameObject gameObject, int depth)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
                return;
            var components = gameObject.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name);
            _output.WriteLine($"{new string(' ', depth * 2)}{gameObject.name} ({string.Join(", ", components)})");
            foreach (Transform child in gameObject.transform)
                Tree(child.gameObject, depth + 1);
        }
    }
}
