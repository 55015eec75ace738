/*
 * Checks that main menu settings reach the engine systems they drive and survive a restart. Each
 * test issues text commands through Game.Execute and reads back PlayerPrefs, PhotonNetwork, the
 * audio mixer, QualitySettings, Screen and UI objects found by path. A restart is done by
 * Game.Start followed by ReachMainMenu, so checks made after it show what was loaded from
 * PlayerPrefs. Static state shared across tests, namely the SensitivityChanged handler, the
 * KeySelection.Keys bindings and BloodAndZombies.Difficulty, is removed or restored before the
 * test ends.
 */
using System.Linq;
using Photon.Pun;
using Solrovik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public sealed class MainMenuTests : GameTest
    {
        public MainMenuTests() => ReachMainMenu();

        [Fact]
        public void PlayerNameIsSavedSetOnTheNetworkAndShownAgain()
        {
            // Typing a name saves it to PlayerPrefs and sets the network nickname at once.
            Game.Execute("type Canvas/Menu/Username Kirill");
            Assert.Equal("Kirill", PlayerPrefs.GetString("PlayerNickname"));
            Assert.Equal("Kirill", PhotonNetwork.NickName);

            // Opening and closing settings must show the saved name in the field again.
            Game.Execute("click Canvas/Menu/Settings");
            Game.Execute("click Canvas/Settings/Close");
            Assert.Equal("Kirill", Host.Game.Find("Canvas/Menu/Username").GetComponent<InputField>().text);

            // Typing nothing clears the nickname; after a restart the empty name is replaced by
            // Default in both the field and the network.
            Game.Execute("type Canvas/Menu/Username");
            Assert.Equal(string.Empty, PhotonNetwork.NickName);
            Game.Start();
            ReachMainMenu();
            Assert.Equal("Default", Host.Game.Find("Canvas/Menu/Username").GetComponent<InputField>().text);
            Assert.Equal("Default", PhotonNetwork.NickName);
        }

        [Fact]
        public void VolumesReachTheMixerAndComeBackAfterARestart()
        {
            Game.Execute("click Canvas/Menu/Settings");
            Game.Execute("set Canvas/Settings/Master -20");
            // The slider values go to the mixer unchanged, and the master volume is also saved as
            // GlobalVolume.
            Game.Execute("set Canvas/Settings/Music -35.5");

            var mixer = Object.FindObjectOfType<SettingsMenu>().audioMixer;
            Assert.True(mixer.GetFloat("Master", out var master) && master == -20f);
            Assert.True(mixer.GetFloat("Music", out var music) && music == -35.5f);
            Assert.Equal(-20f, PlayerPrefs.GetFloat("GlobalVolume"));

            // After the restart the sliders and AudioManager.musicVolume must hold the saved
            // values.
            Game.Start();
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Settings");
            Assert.Equal(-20f, Host.Game.Find("Canvas/Settings/Master").GetComponent<Slider>().value);
            Assert.Equal(-35.5f, Host.Game.Find("Canvas/Settings/Music").GetComponent<Slider>().value);
            Assert.Equal(-35.5f, Object.FindObjectOfType<AudioManager>().musicVolume);
        }

        [Fact]
        public void MusicCrossFadesAndAPauseDoesNotCountAgainstTheTrack()
        {
            var player = Object.FindObjectOfType<MusicPlayer>();
            var first = player.CurrentClipIndex;
            // The time until the next clip starts is the clip length plus BlendOffset.
            var track = player.Clips[first].length + player.BlendOffset;
            var sources = player.GetComponentsInChildren<AudioSource>();
            Assert.Contains(sources, s => s.isPlaying && s.clip == player.Clips[first]);

            Game.Execute("click Canvas/Menu/Settings");
            // Pausing sets the pitch of every source to 0, and the ten paused seconds must not
            // count toward the track time.
            Game.Execute("click Canvas/Settings/Playback/Pause");
            Game.Execute("seconds 10");
            Assert.All(sources, s => Assert.Equal(0f, s.pitch));
            Game.Execute("click Canvas/Settings/Playback/Continue");
            // After Continue, the first clip must still be current 2 s before the track time and
            // replaced at it. For a 100 s clip with a BlendOffset of 0, that is 98 s and then 100
            // s.
            Game.Execute($"seconds {track - 2f}");
            Assert.Equal(first, player.CurrentClipIndex);

            Game.Execute("seconds 2");
            Assert.NotEqual(first, player.CurrentClipIndex);
            Assert.Contains(sources, s => s.isPlaying && s.clip == player.Clips[player.CurrentClipIndex]);
            // Six seconds after the switch, the cross-fade has finished and the new clip's source
            // is at full volume.
            Game.Execute("seconds 6");
            Assert.Equal(1f, sources.Single(s => s.clip == player.Clips[player.CurrentClipIndex]).volume);

            // Stop halts every source, and Restart plays the current clip again.
            Game.Execute("click Canvas/Settings/Playback/Stop");
            Assert.All(sources, s => Assert.False(s.isPlaying));
            Game.Execute("click Canvas/Settings/Playback/Restart");
            Assert.Contains(sources, s => s.isPlaying && s.clip == player.Clips[player.CurrentClipIndex]);
        }

        [Fact]
        public void LanguageSwitchRelabelsTheMenuAndIsKept()
        {
            Game.Execute("click Canvas/Menu/Settings");
            // Next moves from English to Russian; one frame is needed before the labels show the
            // new language.
            Game.Execute("click Canvas/Settings/Language/Next");
            Game.Execute("frames 1");

            Assert.Equal(Languages.Russian, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("Russian", TextAt("Canvas/Settings/Language/Label"));
            Assert.Equal("Звук", TextAt("Canvas/Settings/SoundLabel"));
            Assert.Equal("Russian", PlayerPrefs.GetString("Language"));

            // The language is read back from PlayerPrefs on the restart.
            Game.Start();
            ReachMainMenu();
            Assert.Equal("Выход", TextAt("Canvas/Menu/Quit/Label"));
            Assert.Equal("Европа", LocalizationManager.Instance.GetWordByID(237));
            // The table is parsed with CRLF turned into LF and ';' as the separator, and the entry
            // at index 1 of the row must equal what GetWordByID returned for the same ID.
            var table = Resources.Load<TextAsset>("Localization").text.Replace("\r\n", "\n");
            Assert.Equal("Европа", LocalizationManager.Instance.GenerateLocalizationData(new TextAsset(table), ';').Find(row => row.ID == 237).LocalizationsList[1].Value);

            Game.Execute("click Canvas/Menu/Settings");
            // Previous brings English back.
            Game.Execute("click Canvas/Settings/Language/Previous");
            Game.Execute("frames 1");
            Assert.Equal("English", TextAt("Canvas/Settings/Language/Label"));
            Assert.Equal("Sound", TextAt("Canvas/Settings/SoundLabel"));
        }

        [Fact]
        public void GraphicsChoicesReachTheSettingsAndLabels()
        {
            Game.Execute("click Canvas/Menu/Settings");
            // Next moves from quality level 0 to 1, labelled Fast, while the GraphicsLevel slider
            // sets the level directly.
            Game.Execute("click Canvas/Settings/Quality/Next");
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal("Fast", TextAt("Canvas/Settings/Quality/Label"));

            Game.Execute("set Canvas/Settings/GraphicsLevel 4");
            Assert.Equal(4, QualitySettings.GetQualityLevel());

            Game.Execute("click Canvas/Settings/Resolution/Previous");
            Game.Execute("set Canvas/Settings/Fullscreen off");
            Assert.Equal(2560, Screen.currentResolution.width);
            Assert.False(Screen.fullScreen);
            // The resolution label has the form width x height @ rateHz.
            Assert.Equal("2560 x 1440 @ 60Hz", TextAt("Canvas/Settings/Resolution/Label"));

            // Turning VSync off sets vSyncCount to 0.
            Game.Execute("set Canvas/Settings/VSync off");
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        [Fact]
        public void MouseSettingsAreSavedAndAnnounced()
        {
            // The slider may raise the event more than once, so only at least one raise is
            // required.
            var changes = 0;
            void Count() => changes++;
            SensitivitySlider.SensitivityChanged += Count;
            try
            {
                Game.Execute("click Canvas/Menu/Settings");
                Game.Execute("set Canvas/Settings/Sensitivity 7");
                Game.Execute("set Canvas/Settings/InvertY on");
            }
            finally
            {
                SensitivitySlider.SensitivityChanged -= Count;
            }

            Assert.True(changes >= 1);
            Assert.Equal(7f, SensitivitySlider.Sensitivity);
            // Y inversion is stored as the integer 1.
            Assert.Equal(1, PlayerPrefs.GetInt("Mouse_Y_Inversion"));
        }

        [Fact]
        public void KeyBindingTakesThePressedKeyDigitsAndSpaceIncluded()
        {
            // KeySelection.Keys is static, so it is copied here and restored in the finally block,
            // which keeps other tests on the default bindings.
            var saved = KeySelection.Keys.ToDictionary(k => k.Key, k => k.Value);
            try
            {
                Game.Execute("click Canvas/Menu/Settings");
                Game.Execute("click Canvas/Settings/Keys/Grenade/Select");
                // While the button is waiting for a key it is not interactable.
                Assert.False(Host.Game.Find("Canvas/Settings/Keys/Grenade/Select").GetComponent<Button>().interactable);
                Game.Execute("key Alpha5 down");
                Assert.Equal(KeyCode.Alpha5, KeySelection.Keys["Grenade"]);
                // The label shows the digit itself, not the key name.
                Assert.Equal("5", TextAt("Canvas/Settings/Keys/Grenade/Select/Key"));

                Game.Execute("click Canvas/Settings/Keys/Interact/Select");
                // Space, Tab, arrow and letter keys must all be taken without throwing.
                Game.Execute("key Space down");
                Assert.Equal(KeyCode.Space, KeySelection.Keys["Interact"]);
                Game.Execute("click Canvas/Settings/Keys/Jump/Select");
                Game.Execute("key Tab down");
                Assert.Equal(KeyCode.Tab, KeySelection.Keys["Jump"]);
                Game.Execute("click Canvas/Settings/Keys/Forward/Select");
                Game.Execute("key UpArrow down");
                Assert.Equal(KeyCode.UpArrow, KeySelection.Keys["Forward"]);
                Game.Execute("click Canvas/Settings/Keys/Reload/Select");
                Game.Execute("key Q down");
                Assert.Equal(KeyCode.Q, KeySelection.Keys["Reload"]);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                foreach (var key in saved)
                    KeySelection.Keys[key.Key] = key.Value;
            }
        }

        [Fact]
        public void DifficultySelectorCyclesTheDifficulties()
        {
            Game.Execute("click Canvas/Menu/Settings");
            // Previous from the starting difficulty gives Hard, and Next from Hard wraps to Easy.
            Game.Execute("click Canvas/Settings/Difficulty/Previous");
            Assert.Equal("Hard", BloodAndZombies.Difficulty.difficultyName);
            Assert.Equal("Hard", TextAt("Canvas/Settings/Difficulty/Label"));

            Game.Execute("click Canvas/Settings/Difficulty/Next");
            Assert.Equal("Easy", BloodAndZombies.Difficulty.difficultyName);
            Assert.Equal("Easy", TextAt("Canvas/Settings/Difficulty/Label"));
            // The shared static Difficulty is cleared so the next test does not inherit it.
            BloodAndZombies.Difficulty = null;
        }

        [Fact]
        public void MenuPanelsScrollHighlightAndClose()
        {
            Game.Execute("click Canvas/Menu/Credits/Right");
            Game.Execute("click Canvas/Menu/Levels/Left");
            // These are the anchored positions after a single scroll step on each panel.
            Assert.Equal(1000f, ((RectTransform)Host.Game.Find("Canvas/Menu/Credits/Content").transform).anchoredPosition.x);
            Assert.Equal(-400f, ((RectTransform)Host.Game.Find("Canvas/Menu/Levels/Content").transform).anchoredPosition.x);

            var button = Host.Game.Find("Canvas/Menu/Settings").transform;
            // Hovering turns the label black and grows the button within one second; leaving turns
            // it white and shrinks it within three seconds.
            Game.Execute("pointer Canvas/Menu/Settings enter");
            Game.Execute("seconds 1");
            Assert.Equal(Color.black, Host.Game.Find("Canvas/Menu/Settings/Label").GetComponent<Text>().color);
            Assert.True(button.localScale.x > 1.05f);
            Game.Execute("pointer Canvas/Menu/Settings exit");
            Game.Execute("seconds 3");
            Assert.Equal(Color.white, Host.Game.Find("Canvas/Menu/Settings/Label").GetComponent<Text>().color);
            Assert.True(button.localScale.x < 1.05f);

            Game.Execute("click Canvas/Menu/Settings");
            // Escape closes Settings and shows the menu again.
            Game.Execute("key Escape down");
            Assert.False(Host.Game.Find("Canvas/Settings").activeSelf);
            Assert.True(Host.Game.Find("Canvas/Menu").activeSelf);
        }
    }
}
