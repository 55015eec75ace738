/*
 * Plays the first level from the main menu and checks the spawn, HUD text, movement, damage and
 * respawn, the pause menu and windows, and the test level's time key. The game is driven through
 * command strings passed to Game.Execute. The constructor only reaches the main menu, so each test
 * enters a level itself. Most do so through StartLevel, while the first test watches the loading
 * and the last hosts a lobby game on TestLevel. Press sends a key down and up with no frames in
 * between, so its effects are asserted either at once or after explicit frames, and HUD values are
 * read as text through GameTest.TextAt.
 */
using System.Collections.Generic;
using Solrovik;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public sealed class LevelTests : GameTest
    {
        public LevelTests() => ReachMainMenu();

        private static PlayerState Player => NetworkGameController.LocalPlayerState;

        /// <summary>
        /// Clicks Play and runs 10 frames; the tests that call this read the player and the scene
        /// right after, so they depend on the level standing by then.
        /// </summary>
        private void StartLevel()
        {
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 10");
        }

        private void Press(string key)
        {
            Game.Execute($"key {key} down");
            Game.Execute($"key {key} up");
        }

        [Fact]
        public void StartingALevelSpawnsThePlayerAtItsFlagWithTheStartMoney()
        {
            var progress = new List<string>();
            Game.Execute("click Canvas/Menu/Play");
            // Records the loading window's progress text once per frame, for at most 10 frames,
            // while the active scene is still the main menu. The list must include 40 %.
            for (var i = 0; i < 10 && SceneManager.GetActiveScene().buildIndex == (int)SceneNames.MainMenu; i++)
            {
                progress.Add(TextAt("Canvas/LoadingWindow/ProgressText"));
                Game.Execute("frames 1");
            }

            // The player starts turned, as a spawn may leave him.
            Player.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            Game.Execute("frames 2");
            Assert.Contains("40 %", progress);
            Assert.Equal((int)SceneNames.NewYork, SceneManager.GetActiveScene().buildIndex);
            var spawn = GameObject.Find("Flag1/Spawn").transform.position;
            // The spawn position must match Flag1/Spawn to within 0.01, unaffected by the turn set
            // above.
            Assert.True(Vector3.Distance(spawn, Player.transform.position) < 0.01f);
            Assert.Equal(1, NetworkGameController.LocalPlayerController.TeamId);
            // The range 1000 to 1005 allows a little income earned during the loading frames.
            Assert.InRange(Player.PlayerMoney, 1000, 1005);
            Assert.NotNull(NetPlayerSingleton<PlayerMovement>.Instance.characterController);
            // The local player's weapon must be the one the WeaponInfoContainer names Samurai.
            Assert.Equal("Samurai", Object.FindObjectOfType<WeaponInfoContainer>().GetNameByWeapon(NetworkGameController.LocalPlayerController.CurrentWeapon));

            Game.Execute("seconds 1");
            Assert.Equal("100", TextAt("Canvas/HUD/_healthText"));
            Assert.Equal("200", TextAt("Canvas/HUD/_armorText"));
            // StartsWith allows more text after the number. The number is formatted with
            // NumberFormats.SpacedNumber and no decimals (N0), just as the HUD shows it.
            Assert.StartsWith(Player.PlayerMoney.ToString("N0", NumberFormats.SpacedNumber), TextAt("Canvas/HUD/_moneyAmountText"));
            // After the loading frames and one more second, the round clock must read 9:59.
            Assert.Equal("9:59", TextAt("Canvas/HUD/_roundTime"));

            // The look goes on from the start's turn.
            Game.Execute("axis Mouse X 1");
            Game.Execute("axis Mouse X 0");
            // The yaw must be between 90.5 and 100, meaning it turned by 0.5 to 10 degrees from
            // the 90 set earlier.
            Assert.InRange(Player.transform.eulerAngles.y, 90.5f, 100f);
        }

        [Fact]
        public void AxesMoveAndTurnAndJumpJumpsOrDashes()
        {
            StartLevel();
            var player = Player.transform;
            var camera = GameObject.Find("[LocalPlayer]/CameraRoot").transform;
            var start = player.position;

            Game.Execute("axis Vertical 1");
            Game.Execute("seconds 1");
            Game.Execute("axis Vertical 0");
            // One second of forward axis must carry the player more than 2 units along z.
            Assert.True(player.position.z - start.z > 2f);

            Game.Execute("axis Horizontal -1");
            // Strafing left with LeftShift held must carry the player more than 2 units toward -x
            // in one second.
            Game.Execute("key LeftShift down");
            Game.Execute("seconds 1");
            Game.Execute("key LeftShift up");
            Assert.True(player.position.x < start.x - 2f);
            Game.Execute("axis Horizontal 0");

            // Sprint with no direction: the player stands, with no sprint steps.
            Game.Execute("key LeftShift down");
            Game.Execute("seconds 1");
            // With no direction, both the move speed and the footstep audio source must stay at
            // rest.
            Assert.Equal(0f, NetPlayerSingleton<PlayerMovement>.Instance.currentMoveSpeed);
            Assert.False(NetPlayerSingleton<PlayerMovement>.Instance.audioSource.isPlaying);
            Game.Execute("key LeftShift up");

            Game.Execute("axis Mouse X 2");
            Game.Execute("frames 10");
            Game.Execute("axis Mouse X 0");
            // Ten frames at Mouse X 2 must leave the yaw at 22 degrees to one decimal place, so
            // changing look sensitivity or the spawn's facing breaks this.
            Assert.Equal(22f, player.eulerAngles.y, 1);
            Game.Execute("axis Mouse Y 1");
            Game.Execute("frames 5");
            Game.Execute("axis Mouse Y 0");
            // localEulerAngles keeps angles in 0..360, so an x above 300 is a small negative
            // pitch; for example, -10 degrees reads as 350.
            Assert.True(camera.localEulerAngles.x > 300f);

            Press("Space");
            Game.Execute("frames 20");
            // Space alone jumps: 20 frames later y is above 1.5, and after 2 s it is back at the
            // ground height of 1 to two decimals.
            Assert.True(player.position.y > 1.5f);
            Game.Execute("seconds 2");
            Assert.Equal(1f, player.position.y, 2);

            var before = player.position;
            Game.Execute("axis Vertical 1");
            Press("Space");
            Game.Execute("axis Vertical 0");
            Game.Execute("frames 10");
            // Space pressed with forward input dashes instead: the player covers more than 3 units
            // in 10 frames, the dash fill image drops below 1, and y stays at 1.
            Assert.True(Vector3.Distance(before, player.position) > 3f);
            Assert.True(Host.Game.Find("Canvas/HUD/_dashBackImage").GetComponent<UnityEngine.UI.Image>().fillAmount < 1f);
            Assert.Equal(1f, player.position.y, 2);
        }

        [Fact]
        public void StairsLiftAndTheFallingTriggerPutsThePlayerBackOnGround()
        {
            StartLevel();
            var player = Player.transform;
            // Turns with Mouse X 4.5 for 20 frames before walking, with both the Vertical axis and
            // the W key.
            Game.Execute("axis Mouse X 4.5");
            Game.Execute("frames 20");
            Game.Execute("axis Mouse X 0");
            Game.Execute("axis Vertical 1");
            Game.Execute("seconds 1");
            Game.Execute("axis Vertical 0");
            Game.Execute("key W down");
            Game.Execute("seconds 2");
            Game.Execute("key W up");
            // The walk must lift the player above y 2.5, which the test name credits to the
            // stairs.
            Assert.True(player.position.y > 2.5f);

            Game.Execute("seconds 3");
            // A second turn is followed by 12 s of sprinting forward.
            Game.Execute("axis Mouse X 9");
            Game.Execute("frames 20");
            Game.Execute("axis Mouse X 0");
            Game.Execute("key LeftShift down");
            Game.Execute("axis Vertical 1");
            Game.Execute("seconds 12");
            Game.Execute("axis Vertical 0");
            Game.Execute("key LeftShift up");
            Game.Execute("seconds 2");
            // Two seconds later, the player must be at ground height 1 and within 50 of the origin
            // on both x and z, which the test name credits to the falling trigger.
            Assert.Equal(1f, player.position.y, 2);
            Assert.True(Mathf.Abs(player.position.x) < 50f && Mathf.Abs(player.position.z) < 50f);
        }

        [Fact]
        public void DamageTakesArmourThenHealthAndDeathRespawnsAtTheFlag()
        {
            StartLevel();
            // Every NPC is destroyed so that only the test's damage reaches the player.
            foreach (var enemy in Object.FindObjectsOfType<NpcController>())
                Object.Destroy(enemy.gameObject);
            // 150 damage comes out of armour first: 200 armour becomes 50 and health stays at 100.
            Player.TakeDamage(new Damage(150));
            Assert.Equal(50, Player.CurrentArmor);
            Assert.Equal(100, Player.CurrentHealth);
            // 80 more damage takes the last 50 armour and 30 health, leaving 0 armour and 70
            // health.
            Player.TakeDamage(new Damage(80));
            Assert.Equal(0, Player.CurrentArmor);
            Assert.Equal(70, Player.CurrentHealth);
            Game.Execute("frames 1");
            Assert.Equal("70", TextAt("Canvas/HUD/_healthText"));

            // After 4.1 s health must be 75 and armour 10, so both regenerate.
            Game.Execute("seconds 4.1");
            Assert.Equal(75, Player.CurrentHealth);
            Assert.Equal(10, Player.CurrentArmor);

            // FireDamageController is looked up by name in the assembly of
            // DamagingEffectsController and added to the player.
            Player.gameObject.AddComponent(typeof(DamagingEffectsController).Assembly.GetType("Solrovik.FireDamageController"));
            Game.Execute("seconds 2");
            // Before the fire, health plus armour was 75 + 10 = 85, so any fire damage in 2 s
            // brings the sum below 85.
            Assert.True(Player.CurrentHealth + Player.CurrentArmor < 85);
            // The HUD damage-type icon must show the sprite named fireDamage.
            Assert.Equal("fireDamage", Host.Game.Find("Canvas/HUD/DamageType/Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);

            Player.TakeDamage(new Damage(1000));
            Assert.False(Player.IsAlive);
            Game.Execute("frames 2");
            // Two frames after the killing damage, the temporary death screen must be active and
            // the body animator must be in Death.
            Assert.True(Host.Game.Find("Canvas/HUD/_temporaryDeathScreen").activeSelf);
            Assert.Equal("Death", Player.GetComponent<PlayerInfo>().FullBodyAnimator.CurrentState);
            // Tab as soon as the player is back opens the weapon shop.
            for (var i = 0; i < 600 && !Player.IsAlive; i++)
                Game.Execute("frames 1");
            Press("Tab");
            Game.Execute("frames 15");
            // Tab pressed, followed by 15 frames, must show the weapon shop interface; a second
            // Tab follows.
            Assert.True(Host.Game.Find("Canvas/WeaponShop/Interface").activeSelf);
            Press("Tab");
            Game.Execute("seconds 2");
            Assert.True(Player.IsAlive);
            // After the respawn, health is back at its maximum, the death screen is hidden, the
            // player stands within 1.5 of Flag1/Spawn, and his controls are unlocked.
            Assert.Equal(Player.MaxHealth, Player.CurrentHealth);
            Assert.False(Host.Game.Find("Canvas/HUD/_temporaryDeathScreen").activeSelf);
            Assert.True(Vector3.Distance(GameObject.Find("Flag1/Spawn").transform.position, Player.transform.position) < 1.5f);
            Assert.False(NetworkGameController.LocalPlayerController.IsControlLocked);
        }

        [Fact]
        public void CancelPausesAndWindowsAndTimeStopperToggle()
        {
            StartLevel();
            Press("Escape");
            // Escape must at once show the pause menu, set timeScale to 0, lock controls and show
            // the cursor.
            Assert.True(Host.Game.Find("Canvas/PauseMenu/Menu").activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(NetworkGameController.LocalPlayerController.IsControlLocked);
            Assert.True(Cursor.visible);

            Game.Execute("frames 15");
            Press("Escape");
            Assert.False(Host.Game.Find("Canvas/PauseMenu/Menu").activeSelf);
            // The second Escape must undo all of these: menu hidden, timeScale back to 1, and
            // controls unlocked.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(NetworkGameController.LocalPlayerController.IsControlLocked);

            Press("I");
            Assert.True(Host.Game.Find("Canvas/Info/Panel").activeSelf);
            Press("Escape");
            Assert.False(Host.Game.Find("Canvas/Info/Panel").activeSelf);
        }

        [Fact]
        public void TheTestLevelsTimeStopperKeyTogglesTime()
        {
            // Hosts a lobby game named Alpha on TestLevel, with 20 frames to load, rather than
            // using Play.
            Game.Execute("click Canvas/Menu/Host");
            Game.Execute("type Canvas/Lobby/Creating/Name Alpha");
            Game.Execute("click Canvas/Lobby/Creating/NewGame");
            Game.Execute("click Canvas/Lobby/Levels/TestLevel");
            Game.Execute("frames 20");
            // P toggles timeScale between 0 and 1, and each value is checked with no frames run
            // after the press.
            Press("P");
            Assert.Equal(0f, Time.timeScale);
            Press("P");
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
