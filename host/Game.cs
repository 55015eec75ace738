/*
 * Drives the game from text commands. Start resets Engine, builds the Assets, registers four scene
 * builders and loads scene 0. Execute splits each line into words: path commands first resolve
 * their second word to an object through Find, input commands set keys or axes, and most commands
 * then advance the simulation a frame through Run. Network commands go to Net, which acts on the
 * PhotonServer room and its clients. Show and Tree write what they find to the output writer given
 * at construction.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon;
using Photon.Pun;
using Photon.Realtime;
using Solrovik;
using TMPro;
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
        /// <summary>The lobby's test level, built like the others.</summary>
        private const int TEST_LEVEL = 12;

        /// <summary>The project's input settings: buttons that a key also presses.</summary>
        private static readonly (string key, string button)[] Buttons =
        {
            ("Escape", "Cancel"), ("Space", "Jump"), ("LeftShift", "Sprint"), ("F", "Flashlight Switch"), ("E", "Interact")
        };

        /// <summary>
        /// Commands whose second word is a path of object names and which stop with a message when
        /// nothing is found there.
        /// </summary>
        private static readonly string[] PathCommands = { "click", "type", "set", "pointer", "show", "tree" };

        private readonly TextWriter _output;

        public Game(TextWriter output) => _output = output;

        /// <summary>The prefabs and assets of this start.</summary>
        public Assets Assets { get; private set; }

        public void Start()
        {
            // The reset comes before new Assets, so prefabs and registrations from an earlier
            // start do not carry over.
            Engine.Reset();
            Assets = new Assets();
            var scenes = new Scenes(Assets);
            Register((int)SceneNames.Preload, nameof(SceneNames.Preload), scenes.Preload);
            Register((int)SceneNames.MainMenu, nameof(SceneNames.MainMenu), scenes.MainMenu);
            Register((int)SceneNames.NewYork, nameof(SceneNames.NewYork), scenes.Level);
            Register(TEST_LEVEL, "TestLevel", scenes.TestLevel);
            // Loads the scene registered with build index 0 (the Preload entry above, assuming
            // SceneNames.Preload is 0).
            Engine.LoadScene(0);
        }

        /// <summary>Carries out one command line; false when it asks to stop.</summary>
        public bool Execute(string line)
        {
            // Runs of spaces collapse, so rest rebuilds the text from the third word on with
            // single spaces, e.g. "type Name  a   b" gives "a b".
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            var rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : string.Empty;
            // Resolved only for path commands with a second word; "tree" alone leaves target null
            // and prints every root.
            var target = words.Length > 1 && PathCommands.Contains(words[0]) ? Find(words[1]) : null;
            if (words.Length > 1 && PathCommands.Contains(words[0]) && target == null)
            {
                _output.WriteLine($"Nothing at {words[1]}");
                return true;
            }
            switch (words[0])
            {
                case "frames":
                    Run(int.Parse(words[1]));
                    break;
                case "seconds":
                    // Seconds become whole frames by dividing by Time.STEP and rounding to the
                    // nearest integer.
                    Run((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.STEP));
                    break;
                case "key":
                    // A key also presses the buttons the table maps to it, e.g. "key Escape down"
                    // sets both Cancel and Escape. Any last word other than "down" releases them.
                    foreach (var name in Buttons.Where(b => b.key == Name(words)).Select(b => b.button).Append(Name(words)))
                        Input.SetKey(name, words[words.Length - 1] == "down");
                    Run(1);
                    break;
                case "axis":
                    Input.SetAxis(Name(words), float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
                    Run(1);
                    break;
                case "click":
                    Click(target);
                    break;
                case "type":
                    // Sets the text and then raises onEndEdit with it, as when typing into the
                    // field ends.
                    var field = target.GetComponent<InputField>();
                    field.text = rest;
                    field.onEndEdit.Invoke(field.text);
                    Run(1);
                    break;
                case "set":
                    Set(target, words[2]);
                    Run(1);
                    break;
                case "pointer":
                    // Every MonoBehaviour on the object that implements the handler gets the call.
                    // A third word other than "enter" means exit.
                    foreach (var handler in target.GetComponents<MonoBehaviour>())
                    {
                        if (words[2] == "enter")
                            (handler as IPointerEnterHandler)?.OnPointerEnter(new PointerEventData());
                        else
                            (handler as IPointerExitHandler)?.OnPointerExit(new PointerEventData());
                    }
                    Run(1);
                    break;
                case "show":
                    Show(words[1], target);
                    break;
                case "tree":
                    foreach (var root in words.Length > 1 ? new[] { target } : Engine.Roots().ToArray())
                        Tree(root, 0);
                    break;
                case "net":
                    Net(words.Skip(1).ToArray());
                    break;
                case "quit":
                    return false;
                default:
                    _output.WriteLine($"Unknown command: {words[0]}");
                    break;
            }
            // A command that led Engine to quit also ends the loop, just like "quit".
            return !Engine.IsQuitting;
        }

        /// <summary>A key's or axis's name between the command and its last word; it may hold spaces ("Mouse X").</summary>
        private static string Name(string[] words) => string.Join(" ", words.Skip(1).Take(words.Length - 2));

        /// <summary>
        /// Stops early once Engine is quitting, so a frame count larger than needed is harmless.
        /// </summary>
        public void Run(int frames)
        {
            for (var i = 0; i < frames && !Engine.IsQuitting; i++)
                Engine.Frame();
        }

        /// <summary>The object at a path of names from a root, active or not.</summary>
        /// <remarks>"Name[i]" is the i-th of the objects of that name side by side, from 0.</remarks>
        public static GameObject Find(string path)
        {
            // The first path part is matched against the roots. Each later part is matched against
            // the children of the object found so far, since enumerating a Transform yields its
            // children.
            var level = Engine.Roots().Select(r => r.transform);
            Transform found = null;
            foreach (var part in path.Split('/'))
            {
                var indexed = Regex.Match(part, @"^(.*)\[(\d+)\]$");
                var name = indexed.Success ? indexed.Groups[1].Value : part;
                // Without an index the first match is taken. An index past the matches gives null,
                // and the lookup returns null, e.g. "Canvas/Row[2]" needs three children named
                // Row.
                found = level.Where(t => t.name == name).ElementAtOrDefault(indexed.Success ? int.Parse(indexed.Groups[2].Value) : 0);
                if (found == null)
                    return null;
                level = found.Cast<Transform>();
            }
            return found.gameObject;
        }

        /// <summary>
        /// Every scene load runs the builder and then fills placeholders under each root. The roots
        /// are copied to a list first, so the collection is not read while it is being changed.
        /// </summary>
        private static void Register(int buildIndex, string name, Action build) => Engine.RegisterScene(buildIndex, name, () =>
        {
            build();
            foreach (var root in Engine.Roots().ToList())
                Build.FillPlaceholders(root);
        });

        /// <summary>The other clients of the network stand-in, and its server.</summary>
        private void Net(string[] words)
        {
            switch (words[0])
            {
                case "room":
                    // The fourth word is a build index or a SceneNames member name, e.g.
                    // "NewYork".
                    var map = int.TryParse(words[3], out var index) ? index : (int)Enum.Parse<SceneNames>(words[3]);
                    var password = words.Length > 4 ? words[4] : string.Empty;
                    // The password is stored Base64-encoded from its UTF-8 bytes. The third word
                    // must be one of REGION_SHORT_NAMES, and the localization key at the same
                    // index is stored.
                    PhotonServer.OpenRoom(words[1], words[2], new Hashtable
                    {
                        { NetworkLobbyContoller.GAME_SCENE_KEY, map },
                        { NetworkLobbyContoller.PASSWORD_KEY, Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) },
                        { NetworkLobbyContoller.GAME_WAVE_KEY, 1 },
                        { NetworkLobbyContoller.REGION_KEY, NetworkLobbyContoller.REGION_LOCALIZATION_KEYS[Array.IndexOf(NetworkLobbyContoller.REGION_SHORT_NAMES, words[2])] },
                        { "curScn", map }
                    }, 4, "Host");
                    break;
                // && binds tighter than ||: every one of these needs a current room, and all but
                // join also need a client with the given name. When the check passes, the plain
                // cases below run.
                case "join" or "spawn" or "event" or "leave" when PhotonNetwork.CurrentRoom == null || words[0] != "join" && PhotonServer.Find(words[1]) == null:
                    _output.WriteLine($"No room, or no {words[1]} in it");
                    break;
                case "join":
                    PhotonServer.Join(words[1]);
                    break;
                case "spawn":
                    // Spawns at the first flag that starts owned by team 1; First throws if there
                    // is none.
                    var flag = UnityEngine.Object.FindObjectsOfType<Flag>().First(f => f.StartingOwner == 1);
                    PhotonServer.Instantiate(PhotonServer.Find(words[1]), Assets.Players[0].name, flag.SpawnObject.position);
                    break;
                case "event":
                    var values = words.Skip(3).ToArray();
                    // All numbers gives one int or an int array, anything else the string array.
                    // E.g. "net event c 5 7" sends 7, "net event c 5 1 2" sends {1, 2}, and no
                    // values at all sends an empty int array.
                    object content = !values.All(v => int.TryParse(v, out _)) ? values
                        : values.Length == 1 ? int.Parse(values[0]) : values.Select(int.Parse).ToArray();
                    PhotonServer.RaiseEvent(PhotonServer.Find(words[1]), byte.Parse(words[2]), content);
                    break;
                case "leave":
                    PhotonServer.Leave(PhotonServer.Find(words[1]));
                    break;
                case "drop":
                    PhotonServer.Drop(DisconnectCause.ServerTimeout);
                    break;
                case "down":
                case "up":
                    PhotonServer.Down = words[0] == "down";
                    break;
                default:
                    _output.WriteLine($"Unknown net command: {words[0]}");
                    break;
            }
        }

        /// <summary>
        /// The first control found wins: a slider takes an invariant-culture float, a toggle is on
        /// only for "on", otherwise the object's Dropdown takes an int.
        /// </summary>
        private static void Set(GameObject target, string value)
        {
            if (target.TryGetComponent(out Slider slider))
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (target.TryGetComponent(out Toggle toggle))
                toggle.isOn = value == "on";
            else
                target.GetComponent<Dropdown>().value = int.Parse(value);
        }

        private void Click(GameObject target)
        {
            var button = target.GetComponent<Button>();
            // Only an active, interactable button is invoked. One frame runs either way, so a
            // failed click still advances time.
            if (button != null && button.IsActive() && button.interactable)
                button.onClick.Invoke();
            else
                _output.WriteLine($"Nothing to click at {target.name}");
            Run(1);
        }

        private void Show(string path, GameObject target)
        {
            // Objects with a plain Transform also report their world position and Euler angles; UI
            // objects do not.
            var place = target.transform is RectTransform ? string.Empty : $" at {target.transform.position}, facing {target.transform.eulerAngles}";
            _output.WriteLine($"{path} [{(target.activeInHierarchy ? "active" : "inactive")}]{place}");
            foreach (var component in target.GetComponentsInChildren<Component>(true))
            {
                // An inactive object's Transform, RectTransform included, prints "off" in place of
                // its value. Components for which Value returns null are not printed.
                var value = component is Transform && !component.gameObject.activeSelf ? "off" : Value(component);
                if (value != null)
                    _output.WriteLine($"  {Path(component.transform, target.transform)}: {value}");
            }
        }

        /// <summary>
        /// The first matching arm decides, so an Image that is partly filled shows its fill and not
        /// its color. Text shows its color only when it is not white, and a RectTransform appears
        /// only when moved or scaled.
        /// </summary>
        private static string Value(Component component) => component switch
        {
            Text text => $"\"{text.text}\"" + (text.color == Color.white ? string.Empty : $" {text.color}"),
            TMP_Text text => $"\"{text.text}\"",
            Slider slider => $"slider {slider.value.ToString(CultureInfo.InvariantCulture)}",
            Toggle toggle => toggle.isOn ? "on" : "off",
            Image image when image.fillAmount < 1f => $"fill {image.fillAmount:F2}",
            Image image when image.color != Color.white => $"{image.color}",
            Animation animation when animation.isPlaying => "played",
            Light light => light.enabled ? "light on" : "light off",
            InputField field => $"field \"{field.text}\"",
            Dropdown dropdown => $"dropdown {dropdown.value}",
            AudioSource audio => $"{audio.clip?.name ?? "no clip"} {(audio.isPlaying ? "playing" : "stopped")} at {audio.time:F1} s, volume {audio.volume:F2}, pitch {audio.pitch}",
            RectTransform rect when rect.localScale != Vector3.one || rect.anchoredPosition != Vector2.zero => $"at {rect.anchoredPosition}, scale {rect.localScale}",
            _ => null
        };

        /// <summary>
        /// Builds the path back up to root. The root itself prints just its name, so each line
        /// names where the component sits under the shown object.
        /// </summary>
        private static string Path(Transform transform, Transform root)
            => transform == root ? transform.name : Path(transform.parent, root) + "/" + transform.name;

        private void Tree(GameObject gameObject, int depth)
        {
            // An inactive object is left out along with everything under it.
            if (gameObject == null || !gameObject.activeInHierarchy)
                return;
            // Skip(1) drops the Transform, which Unity always keeps as an object's first
            // component. Indentation is two spaces per depth.
            var components = gameObject.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name);
            _output.WriteLine($"{new string(' ', depth * 2)}{gameObject.name} ({string.Join(", ", components)})");
            foreach (Transform child in gameObject.transform)
                Tree(child.gameObject, depth + 1);
        }
    }
}
