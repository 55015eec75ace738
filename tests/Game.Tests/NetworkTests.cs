/*
 * Tests cooperative play by hosting a room on TestLevel and faking a second player, Bob, with net
 * commands that join, spawn, send numbered events and leave. The static NetworkGameController
 * exposes the local player, every player's state and the player list. The static
 * NetworkMainController raises the events the local side sends, such as shots, deaths, health or
 * armour changes and a win. Tests subscribe to those static events and unsubscribe in finally
 * blocks. Most tests call HostARoom, then BobJoins, in that order, so that Bob's copy exists in a
 * running level before his events arrive.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using Photon.Pun;
using Solrovik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public sealed class NetworkTests : GameTest
    {
        public NetworkTests() => ReachMainMenu();

        /// <summary>
        /// Single throws unless exactly one player state belongs to another client.
        /// </summary>
        private static PlayerState Bob => NetworkGameController.AllPlayerStates.Single(p => !p.PlayerView.IsMine);

        private void HostARoom()
        {
            Game.Execute("click Canvas/Menu/Host");
            Game.Execute("type Canvas/Lobby/Creating/Name Alpha");
            Game.Execute("click Canvas/Lobby/Creating/NewGame");
            Game.Execute("click Canvas/Lobby/Levels/TestLevel");
            // Twenty frames let the level load and the host's player spawn.
            Game.Execute("frames 20");
        }

        /// <summary>Bob joins, spawns his player and sends what a newcomer sends: his weapon, health and name.</summary>
        private void BobJoins()
        {
            Game.Execute("net join Bob");
            Game.Execute("net spawn Bob");
            // A few frames pass so the spawned copy exists before the events that fill it in
            // arrive.
            Game.Execute("frames 3");
            Game.Execute("net event Bob 7 2 1");
            Game.Execute("net event Bob 2 2 100 80 200 50");
            Game.Execute("net event Bob 3 2 Bob");
            Game.Execute("frames 3");
        }

        [Fact]
        public void TheHostsPlayerIsSpawnedThroughTheNetworkAndASecondPlayerMakesItCooperative()
        {
            HostARoom();
            Assert.True(NetworkGameController.LocalPlayerView.IsMine);
            // The local view ID equals the local actor number.
            Assert.Equal(PhotonNetwork.LocalPlayer.ActorNumber, NetworkGameController.LocalPlayerPhotonViewID);
            Assert.Equal(new[] { NetworkGameController.LocalPlayerState }, NetworkGameController.AllPlayerStates);
            // Difficulty is Normal with one player and becomes Hard once a second player is in.
            Assert.Equal("Normal", BloodAndZombies.Difficulty.name);

            BobJoins();
            Assert.Equal(2, NetworkGameController.PlayerListCount);
            Assert.Equal("Hard", BloodAndZombies.Difficulty.name);
        }

        [Fact]
        public void AnotherPlayerComesWithARowAndGoesWithItsCopy()
        {
            HostARoom();
            BobJoins();
            var connection = Host.Game.Find("Canvas/HUD/Connection").GetComponent<CanvasGroup>();
            Assert.True(Host.Game.Find("Canvas/HUD/Connection/Connected").activeSelf);
            Assert.Equal("Bob", TextAt("Canvas/HUD/Connection/Connected/Name"));
            // The connection banner stays fully visible at 1.5 s and has faded out by 5.5 s.
            Game.Execute("seconds 1.5");
            Assert.Equal(1f, connection.alpha);
            Game.Execute("seconds 4");
            Assert.Equal(0f, connection.alpha);

            // The expected fills equal 80 / 100 and 50 / 200 from this event's arguments.
            Game.Execute("net event Bob 4 2 100 80 200 50");
            Game.Execute("frames 2");
            var row = Host.Game.Find("Canvas/HUD/Players/PlayerRow(Clone)").GetComponent<ConnectedPlayerUI>();
            Assert.Equal("Bob", row.PlayearName.text);
            Assert.Equal((0.8f, 0.25f), (row.HealthImageBar.fillAmount, row.ArmorImageBar.fillAmount));

            // When Bob leaves, the banner switches to the disconnected form, his row is destroyed
            // and only the local player stays in the list.
            Game.Execute("net leave Bob");
            Game.Execute("frames 3");
            Assert.False(Host.Game.Find("Canvas/HUD/Connection/Connected").activeSelf);
            Assert.Equal("Bob", TextAt("Canvas/HUD/Connection/Disconnected/Name"));
            Assert.Null(Host.Game.Find("Canvas/HUD/Players/PlayerRow(Clone)"));
            Assert.Equal(new[] { NetworkGameController.LocalPlayer }, NetworkGameController.AllPlayerList);
        }

        [Fact]
        public void AnotherPlayersActionsShowOnItsCopyAndOursGoOut()
        {
            HostARoom();
            BobJoins();
            var sent = new List<int>();
            void Shot(int actor) => sent.Add(actor);
            NetworkMainController.PlayerShot += Shot;
            try
            {
                // Bob shoots at us from behind: the shot is dealt by his own client, not again by its replay.
                Bob.transform.position = NetworkGameController.LocalPlayer.transform.position - new Vector3(0f, 0f, 3f);
                var armor = NetworkGameController.LocalPlayerState.CurrentArmor;
                Game.Execute("net event Bob 1 2");
                Game.Execute("frames 10");
                // The armour must be unchanged, because the replay of his shot deals no damage
                // here.
                Assert.Equal(armor, NetworkGameController.LocalPlayerState.CurrentArmor);

                // These events must turn on Bob's flashlight and create a grenade owned by his
                // copy.
                Game.Execute("net event Bob 10 2 1");
                Game.Execute("net event Bob 11 2");
                Game.Execute("frames 2");
                Assert.True(Bob.GetComponentInChildren<FlashlightController>(true).IsTernOn);
                Assert.Contains(Object.FindObjectsOfType<GrenadeController>(), g => g.Owner == Bob);

                // Bob's copy far from the flag leaves our bot icons as our own place tints them.
                Bob.transform.position += new Vector3(100f, 0f, 100f);
                Game.Execute("frames 5");
                Assert.Equal(Color.white, Host.Game.Find("Canvas/HUD/BotIcon1").GetComponent<Image>().color);

                // Bob's copy dies on our side: his own client shows his death, and our player goes on.
                Bob.TakeDamage(new Damage(1000));
                // The death of Bob's copy must not lock the local player's controls.
                Assert.False(NetworkGameController.LocalPlayerController.IsControlLocked);
                // His death event empties his health bar and tints his icon red, and the next
                // event restores both bars and the icon.
                Game.Execute("net event Bob 5 2");
                Game.Execute("frames 2");
                var row = Bob.ConnectedPlayerUI;
                Assert.Equal((0f, Color.red), (row.HealthImageBar.fillAmount, row.CharacterIcon.color));
                Game.Execute("net event Bob 6 2");
                Game.Execute("frames 2");
                Assert.Equal((1f, 1f, Color.white), (row.HealthImageBar.fillAmount, row.ArmorImageBar.fillAmount, row.CharacterIcon.color));

                // Our click shoots our weapon only, and the shot goes out with our actor number.
                sent.Clear();
                Game.Execute("key Mouse0 down");
                Game.Execute("key Mouse0 up");
                Game.Execute("frames 5");
                Assert.Equal(new[] { NetworkGameController.LocalPlayerPhotonViewID }, sent);
            }
            finally
            {
                NetworkMainController.PlayerShot -= Shot;
            }
        }

        [Fact]
        public void OurRespawnSendsItsFullArmourAndOnlyOurCopyEarnsOurIncome()
        {
            HostARoom();
            BobJoins();
            var sent = new List<int[]>();
            void Sent(int[] state) => sent.Add(state);
            NetworkMainController.PlayerHealthOrArmorUpgraded += Sent;
            try
            {
                NetworkGameController.LocalPlayerState.TakeDamage(new Damage(1000));
                // Waits up to 600 frames for the respawn, then two more frames for the event to go
                // out.
                for (var i = 0; i < 600 && !NetworkGameController.LocalPlayerState.IsAlive; i++)
                    Game.Execute("frames 1");
                Game.Execute("frames 2");
            }
            finally
            {
                NetworkMainController.PlayerHealthOrArmorUpgraded -= Sent;
            }
            // The last payload starts with the local view ID, followed by the full values after
            // the respawn.
            Assert.Equal(new[] { NetworkGameController.LocalPlayerPhotonViewID, 100, 100, 200, 200 }, sent.Last());
            // The income each second is counted once, for our player, not again for Bob's copy.
            Assert.Equal(NetworkGameController.LocalPlayerState.PlayerMoney, StatisticsManager.AmountEarnedMoneysForGame);
        }

        [Fact]
        public void TheHostsWinAtTheRoundsEndIsSentToTheClients()
        {
            HostARoom();
            BobJoins();
            var wins = 0;
            void Won() => wins++;
            NetworkMainController.OnWin += Won;
            try
            {
                // With the round nearly over, three seconds end it, and OnWin must be raised
                // exactly once.
                SetRoundTimeLeft(0.1f);
                Game.Execute("seconds 3");
            }
            finally
            {
                NetworkMainController.OnWin -= Won;
            }
            Assert.Equal(1, wins);
            Assert.True(Object.FindObjectOfType<GameManager>().victoryScreen.activeSelf);
            Assert.True(Host.Game.Find("Canvas/_winScreen/Results").activeInHierarchy);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WhenEveryPlayerIsDeadForTenSecondsTheHostLeaves()
        {
            HostARoom();
            BobJoins();
            var died = new List<int>();
            void Died(int actor) => died.Add(actor);
            NetworkMainController.PlayerDied += Died;
            try
            {
                // With no flag left to its team the player's death is final.
                foreach (var flag in Object.FindObjectsOfType<Flag>())
                    flag.Set("_teamOwnerId", 2);
                Game.Execute("net event Bob 5 2");
                NetworkGameController.LocalPlayerState.TakeDamage(new Damage(1000));
                Game.Execute("seconds 5");
                // Bob's death, under actor number 2, is reported before ours.
                Assert.Equal(new[] { 2, NetworkGameController.LocalPlayerPhotonViewID }, died);
                Assert.NotNull(PhotonNetwork.CurrentRoom);

                // Both deaths came within half a second: Bob's revival cancels the countdown, and his next death starts it again.
                Game.Execute("net event Bob 6 2");
                // After Bob's revival the room must still be there seven seconds later; after his
                // next death, eleven seconds make the host leave and load the main menu.
                Game.Execute("seconds 7");
                Assert.NotNull(PhotonNetwork.CurrentRoom);
                Game.Execute("net event Bob 5 2");
                Game.Execute("seconds 11");
            }
            finally
            {
                NetworkMainController.PlayerDied -= Died;
            }
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Equal((int)SceneNames.MainMenu, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void AClientTakesTheHostsDamageShowsItsVictoryAndLeavesWhenTheHostDoes()
        {
            // A fake host room on TestLevel is joined, so the local player is the client and
            // becomes actor 2.
            Game.Execute("net room Beta eu 12");
            Game.Execute("click Canvas/Menu/Find");
            Game.Execute("frames 60");
            Game.Execute("click Canvas/Lobby/Finding/Rooms/RoomRow(Clone)");
            Game.Execute("click Canvas/Lobby/Connecting/Connect");
            Game.Execute("frames 30");
            Assert.Equal(2, NetworkGameController.LocalPlayerPhotonViewID);

            // The host deals the damage to our player and sends it to us.
            var armor = NetworkGameController.LocalPlayerState.CurrentArmor;
            // A damage event from the host lowers the local armour by exactly the value sent.
            Game.Execute("net event Host 9 2 30");
            Game.Execute("frames 2");
            Assert.Equal(armor - 30, NetworkGameController.LocalPlayerState.CurrentArmor);

            // This event from the host must bring up the victory screen on the client.
            Game.Execute("net event Host 27 0");
            Game.Execute("seconds 3");
            Assert.True(Object.FindObjectOfType<GameManager>().victoryScreen.activeSelf);

            // When the host leaves, the client leaves the room and returns to the main menu
            // without throwing.
            Game.Execute("net leave Host");
            Game.Execute("frames 20");
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Equal((int)SceneNames.MainMenu, SceneManager.GetActiveScene().buildIndex);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
