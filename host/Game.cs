using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using Solrovik;
using UnityEngine;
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
            Register(SceneNames.Preload, Scenes.Preload);
            Register(SceneNames.MainMenu, Scenes.MainMenu);
            Engine.MakingAssets = true;
            var players = new[] { "Johnson", "Alice", "Margo", "Michael" }.Select(name => new GameObject(name)).ToArray();
            Engine.MakingAssets = false;
            Resources.Register(nameof(NetworkPrefabsHolder), ScriptableObject.CreateInstance<NetworkPrefabsHolder>().Set("_networkPrefabs", players));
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
            Text text => $"\"{text.text}\"",
            Slider slider => $"slider {slider.value.ToString(CultureInfo.InvariantCulture)}",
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
