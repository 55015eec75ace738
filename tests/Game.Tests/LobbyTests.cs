/*
 * Exercises the lobby and connection flow by driving the game with text commands through
 * Game.Execute. The commands click, type, set controls, advance frames or seconds, and use net
 * commands that fake rooms, outages and drops. Every test starts at the main menu, because xUnit
 * builds a new instance for each test and the constructor calls ReachMainMenu. Results are read
 * back from PhotonNetwork, the static NetworkMainController, the active scene's build index and UI
 * objects found by path. Handlers added to the static NetStatusChanged event are removed in a
 * finally block, so a failing test cannot leave them attached for later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Photon;
using Photon.Pun;
using Solrovik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using NetStatuses = Solrovik.NetworkMainController.NetStatuses;

namespace Game.Tests
{
    public sealed class LobbyTests : GameTest
    {
        public LobbyTests() => ReachMainMenu();

        /// <summary>
        /// Compared against SceneNames values cast to int, so the enum must follow the build order
        /// of the scenes.
        /// </summary>
        private static int Scene => SceneManager.GetActiveScene().buildIndex;

        /// <summary>
        /// The order matters: Host opens the creating panel, the fields are filled before NewGame
        /// opens the level list, and clicking a level creates the room. The password may be empty.
        /// </summary>
        private void CreateRoom(string name, string password, string levelButton)
        {
            Game.Execute("click Canvas/Menu/Host");
            Game.Execute($"type Canvas/Lobby/Creating/Name {name}");
            Game.Execute($"type Canvas/Lobby/Creating/Password {password}");
            Game.Execute("click Canvas/Lobby/Creating/NewGame");
            Game.Execute($"click Canvas/Lobby/Levels/{levelButton}");
        }

        [Fact]
        public void HostingCreatesTheRoomAndLoadsItsLevel()
        {
            Game.Execute("click Canvas/Menu/Host");
            Game.Execute("click Canvas/Lobby/Creating/NewGame");
            // NewGame with no name typed must leave the level list hidden.
            Assert.False(Host.Game.Find("Canvas/Lobby/Levels").activeSelf);

            var statuses = new List<NetStatuses>();
            // A named local function is used so that the same delegate can be removed again in the
            // finally block.
            void Record(NetStatuses status) => statuses.Add(status);
            NetworkMainController.NetStatusChanged += Record;
            var progress = new List<string>();
            try
            {
                // Choosing a region reconnects to it, so five frames pass before hosting starts.
                Game.Execute("set Canvas/Lobby/Creating/Region 1");
                Game.Execute("frames 5");
                CreateRoom("Alpha", "secret", "NewYork");
                // The loading text is sampled each frame only while the menu scene is still
                // active, so the progress shown before the level replaces the menu is captured.
                for (var i = 0; i < 10; i++)
                {
                    Game.Execute("frames 1");
                    if (Scene == (int)SceneNames.MainMenu)
                        progress.Add(TextAt("Canvas/LoadingWindow/ProgressText"));
                }
            }
            finally
            {
                NetworkMainController.NetStatusChanged -= Record;
            }

            var room = PhotonNetwork.CurrentRoom;
            Assert.Equal("Alpha", room.Name);
            // Rooms are created for four players, the map property holds the level's build index
            // and the wave property starts at 1.
            Assert.Equal(4, room.MaxPlayers);
            Assert.Equal((int)SceneNames.NewYork, room.CustomProperties["map"]);
            // The stored password is the Base64 form of its UTF-8 bytes, so it is decoded the same
            // way before comparing.
            Assert.Equal("secret", Encoding.UTF8.GetString(Convert.FromBase64String((string)room.CustomProperties["psw"])));
            Assert.Equal(1, room.CustomProperties["wave"]);
            Assert.Equal(235, room.CustomProperties["reg"]);
            // SkipWhile drops statuses raised by the earlier region reconnect and Distinct merges
            // repeats, so the room join must go exactly Connecting then Connected.
            Assert.Equal(new[] { NetStatuses.ConnectingToRoom, NetStatuses.ConnectedToRoom }, statuses.SkipWhile(s => s != NetStatuses.ConnectingToRoom).Distinct());
            Assert.Contains("40 %", progress);
            Assert.Equal((int)SceneNames.NewYork, Scene);
        }

        [Fact]
        public void FindingListsRoomsOfEveryRegionAndJoinsWithThePassword()
        {
            // The fake rooms name a region and a level, given by name or build index, plus an
            // optional password; 12 is the build index that TestLevel loads, as a later test
            // asserts.
            Game.Execute("net room Beta ru NewYork pw");
            Game.Execute("net room Gamma jp 12");
            Game.Execute("click Canvas/Menu/Find");
            // Sixty frames let rooms from every region reach the list.
            Game.Execute("frames 60");

            var rows = Host.Game.Find("Canvas/Lobby/Finding/Rooms").GetComponentsInChildren<Button>();
            // In each row the second Text holds the room name; the texts after it hold the level,
            // a count, players and the region label.
            var names = rows.Select(r => r.GetComponentsInChildren<Text>()[1].text).ToList();
            Assert.Contains("Beta", names);
            Assert.Contains("Gamma", names);
            var beta = rows[names.IndexOf("Beta")].GetComponentsInChildren<Text>();
            Assert.Equal(new[] { "NewYork", "1", "1/4", "Russia" }, beta.Skip(2).Select(t => t.text));

            // The [n] suffix picks the n-th clone of that name, which matches the order of the
            // buttons read above.
            Game.Execute($"click Canvas/Lobby/Finding/Rooms/RoomRow(Clone)[{names.IndexOf("Beta")}]");
            Game.Execute("type Canvas/Lobby/Connecting/Password wrong");
            Game.Execute("click Canvas/Lobby/Connecting/Connect");
            // A wrong password must not join the room.
            Game.Execute("frames 10");
            Assert.Null(PhotonNetwork.CurrentRoom);

            Game.Execute("type Canvas/Lobby/Connecting/Password pw");
            Game.Execute("click Canvas/Lobby/Connecting/Connect");
            Game.Execute("frames 20");
            Assert.Equal("Beta", PhotonNetwork.CurrentRoom.Name);
            // Joining moves the client to the room's region.
            Assert.Equal("ru/*", PhotonNetwork.CloudRegion);
            Assert.Equal(NetStatuses.ConnectedToRoom, NetworkMainController.CurrentNetStatus);
            Assert.Equal((int)SceneNames.NewYork, Scene);
        }

        [Fact]
        public void LeavingReturnsToTheMainMenuInARoomAndOffline()
        {
            CreateRoom("Alpha", "", "TestLevel");
            Game.Execute("frames 20");
            // TestLevel is build index 12.
            Assert.Equal(12, Scene);
            Game.Execute("click Canvas/Exit");
            Game.Execute("frames 20");
            Assert.Equal((int)SceneNames.MainMenu, Scene);
            Assert.Null(PhotonNetwork.CurrentRoom);
            // Leaving a room goes back to the master server instead of disconnecting.
            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);

            // A session started with Play must also return to the menu without showing the
            // disconnect notice.
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 20");
            Assert.Equal((int)SceneNames.NewYork, Scene);
            Game.Execute("click Canvas/Exit");
            Game.Execute("frames 20");
            Assert.Equal((int)SceneNames.MainMenu, Scene);
            Assert.False(Host.Game.Find("Canvas/Lobby/Disconnected").activeSelf);
        }

        [Fact]
        public void AnUnexpectedDisconnectIsShownOnTheNextScene()
        {
            CreateRoom("Alpha", "", "TestLevel");
            Game.Execute("frames 20");
            // The connection is dropped while in the level, and ten seconds pass before leaving.
            Game.Execute("net drop");
            Game.Execute("seconds 10");
            Game.Execute("click Canvas/Exit");
            Game.Execute("frames 20");

            Assert.Equal((int)SceneNames.MainMenu, Scene);
            Assert.True(Host.Game.Find("Canvas/Lobby/Disconnected").activeSelf);
            // The notice appears on the menu and the WereDisconnected flag is cleared once it has
            // been shown.
            Assert.False(NetworkMainController.WereDisconnected);
        }

        [Fact]
        public void ChoosingARegionReconnectsThere()
        {
            // Region index 6 is Russia, which must become the short code ru and the finding label.
            Game.Execute("set Canvas/Lobby/Creating/Region 6");
            Game.Execute("frames 5");

            Assert.Equal("ru", NetworkMainController.CurrentRegionShort);
            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);
            Assert.Equal("Finding rooms: Russia", TextAt("Canvas/Lobby/Finding/Info"));
        }

        [Fact]
        public void ARefusedCreateGoesBackToTheMasterServer()
        {
            // A room named Alpha already exists, so creating another Alpha is refused, and the
            // client must end back on the master server with the loading window hidden.
            Game.Execute("net room Alpha eu NewYork");
            CreateRoom("Alpha", "", "NewYork");
            Game.Execute("frames 5");

            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);
            Assert.False(Host.Game.Find("Canvas/LoadingWindow").activeSelf);
            Assert.Equal((int)SceneNames.MainMenu, Scene);
        }

        [Fact]
        public void WithNoServerTheMenuStillOpensAndConnectsLater()
        {
            // Clearing saved prefs and restarting removes any stored region, so the best region
            // has to be found anew.
            PlayerPrefs.DeleteAll();
            Game.Start();
            Game.Execute("net down");
            Game.Execute("frames 20");
            Assert.Equal((int)SceneNames.MainMenu, Scene);
            Assert.Null(NetworkMainController.BestRegion);
            // With the server down, the menu still loads, no best region is set and nothing
            // throws.
            Assert.Empty(Engine.Exceptions);

            Game.Execute("net up");
            Game.Execute("frames 5");
            // Once the server is back, eu becomes the best region within five frames and the
            // client reaches the master server.
            Assert.Equal("eu", NetworkMainController.BestRegion);
            Assert.Equal(NetStatuses.ConnectedToMaster, NetworkMainController.CurrentNetStatus);
        }
    }
}
