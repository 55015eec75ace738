/*
 * Builds each scene's objects and components in code: the boot scene, the main menu, and the
 * normal and test levels. Every scene first gets the shared managers from Common, whose
 * SceneLoadingManager is given the loading window's progress bar and text. MainMenu adds the
 * audio, localization and settings managers, the lobby from Lobby and the menu and settings
 * panels, and wires buttons, sliders and toggles to those components. Some panels are looked up by
 * name later, so the names given at build time must match the names looked up.
 */
using System.Linq;
using Solrovik;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scenes, built as their scene files would hold them.
    /// </summary>
    public sealed class Scenes
    {
        /// <summary>
        /// Supplies the mixer, music clips, difficulty data and room row prefab that the built
        /// components are given.
        /// </summary>
        private readonly Assets _assets;

        public Scenes(Assets assets) => _assets = assets;

        /// <summary>
        /// The boot scene puts the progress bar and text straight on the canvas, with no
        /// LoadingWindow panel, so Common creates an empty LoadingWindow for the loading manager.
        /// </summary>
        public void Preload()
        {
            var canvas = Build.Canvas();
            Common(canvas, Build.Slider("ProgressBar", canvas), Build.Text("ProgressText", canvas));
        }

        /// <summary>
        /// Managers are built before the canvas; the loading manager returned by Common is what the
        /// Play button calls, and the Settings and Close buttons swap the menu and settings panels.
        /// </summary>
        public void MainMenu()
        {
            Build.Add<LocalizationManager>("LocalizationManager").pathToFile = "Localization";
            Build.Add<AudioManager>("AudioManager").Set("audioMixer", _assets.Mixer);
            Build.Add<LocalUserData>("LocalUserData");
            var music = Build.Add<MusicPlayer>("MusicPlayer").Set("_clips", _assets.Music).Set("_blendTime", 2f).Set("_blendOffset", 1f);
            music.Set("_mainMusicSource", Build.Add<AudioSource>("Main", music.transform)).Set("_blendingMusicSource", Build.Add<AudioSource>("Blending", music.transform));
            var settingsMenu = Build.Add<SettingsMenu>("SettingsMenu");
            settingsMenu.audioMixer = _assets.Mixer;
            var graphicsLevels = Build.Add<ChangingGraphicsLevels>("ChangingGraphicsLevels");

            var canvas = Build.Canvas();
            // LoadingWindow is made before Common runs, so Common's canvas.Find picks it up along
            // with the progress bar and text built inside it.
            var window = Build.Panel("LoadingWindow", canvas);
            var loading = Common(canvas, Build.Slider("ProgressBar", window), Build.Text("ProgressText", window));

            var lobby = Lobby(canvas);
            var menu = Build.Panel("Menu", canvas);
            // lobby.Find looks up direct children of the lobby by name, so these strings must
            // match the panels named in Lobby; a mismatch gives null and the click throws.
            Build.Button("Host", menu, () => lobby.Find("Creating").gameObject.SetActive(true));
            Build.Button("Find", menu, () =>
            {
                // Showing the Finding panel is paired with joining the lobby; the Back button
                // built in Lobby hides it and leaves.
                lobby.Find("Finding").gameObject.SetActive(true);
                NetworkMainController.JoinLobby();
            });
            var zone = Build.Object("NewYork", Build.Panel("Zones", menu), typeof(RectTransform), typeof(Button)).AddComponent<ZoneSelection>().Set("_selected", true);
            zone.GetComponent<Button>().onClick.AddListener(zone.Select);
            Build.Button("Play", menu, loading.LoadLevelAsyncByScriptBySceneName);
            // Settings is passed false and is shown only when the Settings button runs, which also
            // hides the menu.
            var settings = Build.Panel("Settings", canvas, false);
            Build.Label("Label", Build.Button("Quit", menu, Build.Add<MainMenu>("MainMenu").ExitGame).transform, 3);
            var open = Build.Button("Settings", menu, () =>
            {
                settings.gameObject.SetActive(true);
                menu.gameObject.SetActive(false);
            });
            open.gameObject.AddComponent<GoToButtonController>().buttonText = Build.Label("Label", open.transform, 2);
            open.gameObject.AddComponent<HighlighitController>().maxScale = Vector3.one * 1.2f;
            Build.Object("Username", menu, typeof(RectTransform), typeof(InputField), typeof(UsernameSaver));
            var credits = Pages<ChangingScreen>("Credits", menu);
            Build.Button("Left", credits.transform, credits.SctollLeft);
            Build.Button("Right", credits.transform, credits.SctollRight);
            var levels = Pages<FlippingButtons>("Levels", menu);
            Build.Button("Left", levels.transform, levels.SctollLeft);
            Build.Button("Right", levels.transform, levels.SctollRight);

            // Close calls a WindowExiter added to the settings panel, whose openedWindow is the
            // menu object that the Settings button hid.
            Build.Button("Close", settings, settings.gameObject.AddComponent<WindowExiter>().Set("openedWindow", menu.gameObject).Close);
            Build.Label("SoundLabel", settings, 5);
            foreach (var volume in new[] { AudioManager.eAudioVolume.Master, AudioManager.eAudioVolume.Music, AudioManager.eAudioVolume.Effects })
            {
                // Each slider is named by its enum value, so Master, Music and Effects, and spans
                // -80 to 0; its AudioSlider gets the mixer and that volume value.
                var slider = Build.Slider(volume.ToString(), settings, -80f, 0f);
                slider.gameObject.AddComponent<AudioSlider>().Set("_audioMixer", _assets.Mixer).Set("volumePreference", volume);
            }
            var playback = Build.Panel("Playback", settings);
            Build.Button("Pause", playback, music.PauseMusic);
            Build.Button("Continue", playback, music.ContinueMusic);
            Build.Button("Stop", playback, music.StopMusic);
            Build.Button("Restart", playback, music.RestartMusic);
            Build.Label("LanguageLabel", settings, 4);
            Build.Switch<LanguageSelection>("Language", settings);
            Build.Label("GraphicsLabel", settings, 6);
            Build.Switch<QualitySelection>("Quality", settings).Set("_qualityNames", QualitySettings.names);
            // The dropdown options follow QualitySettings.names in order, so the index that
            // onValueChanged passes to SetQuality is that name's index: picking the third name
            // passes 2.
            var graphicsLevel = Build.Object("GraphicsLevel", settings, typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            graphicsLevel.AddOptions(QualitySettings.names.Select(name => new Dropdown.OptionData(name)).ToList());
            graphicsLevel.onValueChanged.AddListener(graphicsLevels.SetQuality);
            // SetIsOnWithoutNotify shows the toggle as on without raising onValueChanged, so
            // building the scene fires no handler.
            Build.Toggle("VSync", settings, settingsMenu.ChangeFrameRate).SetIsOnWithoutNotify(true);
            var resolution = Build.Switch<ScreenSizeSelection>("Resolution", settings);
            Build.Toggle("Fullscreen", settings, resolution.SetFullScreen, settingsMenu.SetFullScreen).SetIsOnWithoutNotify(true);
            Build.Label("ControlsLabel", settings, 7);
            Build.Slider("Sensitivity", settings, 1f, 10f).gameObject.AddComponent<SensitivitySlider>();
            Build.Toggle("InvertY", settings).gameObject.AddComponent<MouseInversionToggle>();
            var keys = Build.Panel("Keys", settings);
            // The action names are copied to a list before looping, so the dictionary itself is
            // not enumerated; each panel takes the name with its spaces removed, so Move Forward
            // would become MoveForward.
            foreach (var action in KeySelection.Keys.Keys.ToList())
            {
                var select = Build.Object("Select", Build.Panel(action.Replace(" ", string.Empty), keys), typeof(RectTransform), typeof(Button));
                var key = select.AddComponent<KeySelection>();
                key.text = Build.Text("Key", select.transform);
                select.GetComponent<Button>().onClick.AddListener(key.StartSelectKey);
            }
            Build.Label("DifficultyLabel", settings, 8);
            Build.Switch<DifficultySelection>("Difficulty", settings).Set("difficultyDatas", _assets.Difficulties);
        }

        /// <summary>A level, built by Level.</summary>
        public void Level() => Level(false);

        public void TestLevel() => Level(true);

        private void Level(bool isTestLevel)
        {
            var canvas = Build.Canvas();
            var window = Build.Panel("LoadingWindow", canvas);
            Common(canvas, Build.Slider("ProgressBar", window), Build.Text("ProgressText", window));
            // Host. is needed because inside Scenes the bare name Level resolves to these methods,
            // not to the Level type.
            Host.Level.Build(_assets, canvas, isTestLevel);
        }

        /// <summary>The lobby: creating a room, choosing its level, finding and joining rooms, the disconnect notice.</summary>
        private Transform Lobby(Transform canvas)
        {
            // The lobby carries the controller and the rooms updater; its five panels are children
            // named as MainMenu's Find calls expect, and each is passed false until shown.
            var lobby = Build.Object("Lobby", canvas, typeof(RectTransform), typeof(NetworkLobbyContoller), typeof(RoomsUpdater));
            var creating = Build.Panel("Creating", lobby.transform, false);
            var levels = Build.Panel("Levels", lobby.transform, false);
            var finding = Build.Panel("Finding", lobby.transform, false);
            var connecting = Build.Panel("Connecting", lobby.transform, false);
            var disconnected = Build.Panel("Disconnected", lobby.transform, false);
            Build.Button("Back", finding, () =>
            {
                finding.gameObject.SetActive(false);
                NetworkMainController.LeaveLobby();
            });
            Build.Button("Ok", disconnected, () => disconnected.gameObject.SetActive(false));
            object newYork = new LevelData();
            // The NewYork level data is given its scene and a start button in the Levels panel,
            // and is the only entry in the multiplayer level list below.
            newYork.Set("_sceneName", SceneNames.NewYork).Set("_levelStartButton", Build.Button("NewYork", levels, () => { }));
            // These buttons are built with empty actions and handed to the controller together
            // with the panels and fields it works with.
            lobby.GetComponent<NetworkLobbyContoller>()
                .Set("_creatingRoomPanel", creating.gameObject)
                .Set("_serverRegionDropDown", Build.Object("Region", creating, typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>())
                .Set("_creatingRoomNameField", Build.Object("Name", creating, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
                .Set("_creatingRoomPasswordField", Build.Object("Password", creating, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
                .Set("_creatingRoomNewGameButton", Build.Button("NewGame", creating, () => { }))
                .Set("_choosingLevelPanel", levels.gameObject)
                .Set("_startTestLevelButton", Build.Button("TestLevel", levels, () => { }))
                .Set("_levelDatasMultiplayer", new[] { (LevelData)newYork })
                .Set("_lobbyConnectionInfo", Build.Text("Info", finding))
                .Set("_findingRoomPanel", finding.gameObject)
                .Set("_connectingToRoomPanel", connecting.gameObject)
                .Set("_connectingToRoomNameField", Build.Object("Name", connecting, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
                .Set("_connectingToRoomPasswordFiel", Build.Object("Password", connecting, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
                .Set("_connectingToRoomButton", Build.Button("Connect", connecting, () => { }))
                .Set("_disconnectMenuPanel", disconnected.gameObject);
            lobby.GetComponent<RoomsUpdater>().Set("_roomsContent", Build.Panel("Rooms", finding)).Set("_roomRowPrefab", _assets.RoomRow);
            // The transform is returned so MainMenu can look up the Creating and Finding panels by
            // name.
            return lobby.transform;
        }

        /// <summary>A scrolled panel: its content and a page 40 wide.</summary>
        private static T Pages<T>(string name, Transform parent) where T : MonoBehaviour
        {
            // T is added beside a RectTransform; Content and Page are built inside it and cast to
            // RectTransform, and the cast throws if Build.Panel gives a plain Transform.
            var pages = Build.Object(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
            var content = (RectTransform)Build.Panel("Content", pages.transform);
            var page = (RectTransform)Build.Panel("Page", content);
            // sizeDelta makes the page 40 by 20 beyond the rectangle of its anchors.
            page.sizeDelta = new Vector2(40f, 20f);
            return pages.Set("content", content).Set("textPanel", page);
        }

        /// <summary>The Steam achievements that totals unlock, by the names SteamAchivementController reads.</summary>
        private static readonly string[] Achievements =
        {
            "kill", "kill10", "kill50", "kill100", "kill250", "money1000", "money10000", "money50000", "money100000", "money500000",
            "sniper", "sniper10", "sniper50", "sniper100", "sniper200", "sniper500"
        };

        /// <summary>
        /// What every scene holds: the loading manager, the network controller, the net debug view
        /// and the achievements.
        /// </summary>
        private static SceneLoadingManager Common(Transform canvas, Slider progressBar, Text progressText)
        {
            // Every scene registers the achievement names here, each time as a new list copied
            // from the static array.
            Build.Add<SteamAchivementController>("SteamAchivementController").Set("achiveCollection", Achievements.ToList());
            var loading = Build.Add<SceneLoadingManager>("SceneLoadingManager");
            // Scenes that built a LoadingWindow panel before calling keep it; otherwise, as in
            // Preload, Find returns null and an empty one is made on the canvas.
            loading.loadingWindow = canvas.Find("LoadingWindow")?.gameObject ?? Build.Object("LoadingWindow", canvas, typeof(RectTransform));
            loading.progressBar = progressBar;
            loading.progressText = progressText;
            Build.Add<NetworkMainController>("NetworkMainController").Set("_sceneLoadingManager", loading);
            var debug = Build.Add<NetDebug>("NetDebug");
            var debugCanvas = Build.Canvas("DebugCanvas");
            // Passing false keeps the debug canvas's local position, rotation and scale under
            // NetDebug instead of its world ones.
            debugCanvas.SetParent(debug.transform, false);
            debug.Set("_debugTextFields", new[] { Build.Text("Line1", debugCanvas), Build.Text("Line2", debugCanvas), Build.Text("Line3", debugCanvas) });
            return loading;
        }
    }
}
