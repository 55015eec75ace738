/*
 * Drives the game from its start through loading and checks what it leaves behind: the network
 * status in both the controller and PlayerPrefs, the prefab pool, the progress widgets, the active
 * scene, and that the engine recorded no exceptions. Other tests check three more things: quitting
 * from the menu, a key saved through DataSaver outliving a restart, and the order of lines on the
 * network debug canvas.
 */
using Photon.Pun;
using sdf;
using Solrovik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using NetStatuses = Solrovik.NetworkMainController.NetStatuses;

namespace Game.Tests
{
    public sealed class StartTests : GameTest
    {
        [Fact]
        public void StartConnectsFillsThePoolAndReachesTheMainMenu()
        {
            // The progress widgets are looked up before any frames run, so the same components are
            // read again once loading has finished.
            var progressText = Host.Game.Find("Canvas/ProgressText").GetComponent<Text>();
            var progressBar = Host.Game.Find("Canvas/ProgressBar").GetComponent<Slider>();

            Game.Execute("frames 20");
            // The tree command writes the scene hierarchy to Output, which the MainMenu assertion
            // below searches.
            Game.Execute("tree");

            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);
            Assert.Equal((int)NetStatuses.ConnectedToMaster, PlayerPrefs.GetInt("NetStatus"));
            Assert.Equal(4, ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache.Count);
            Assert.Equal("100 %", progressText.text);
            Assert.Equal(1f, progressBar.value);
            Assert.Equal((int)SceneNames.MainMenu, SceneManager.GetActiveScene().buildIndex);
            Assert.Contains("MainMenu (MainMenu)", Output.ToString());
            Assert.Empty(Engine.Exceptions);

            // A second Start must keep the connection the first run made instead of dropping it.
            Game.Start();
            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);
        }

        [Fact]
        public void QuitButtonEndsTheProgramAndDisconnects()
        {
            Game.Execute("frames 20");

            Assert.False(Game.Execute("click Canvas/Menu/Quit"));
            Assert.True(Engine.IsQuitting);
            Assert.Equal(NetStatuses.Disconnecting, NetworkMainController.CurrentNetStatus);
        }

        [Fact]
        public void SavedDataSurvivesARestart()
        {
            DataSaver.SaveData("kills", "3");

            Game.Start();
            Game.Execute("frames 20");

            Assert.True(DataSaver.HasSavedKey("kills"));
            Assert.Equal("3", DataSaver.GetSavedDataByKey("kills"));
            // A key that was never saved reads back as an empty string, not null.
            Assert.Equal(string.Empty, DataSaver.GetSavedDataByKey("money"));
        }

        [Fact]
        public void NetDebugShowsTheNewestMessagesLast()
        {
            var lines = Host.Game.Find("NetDebug/DebugCanvas");

            Game.Execute("frames 1");

            var texts = lines.GetComponentsInChildren<Text>();
            Assert.Equal("Connected to region: eu", texts[1].text);
            Assert.Equal("<color=red>Current net status: ConnectedToMaster</color>", texts[2].text);
        }
    }
}
