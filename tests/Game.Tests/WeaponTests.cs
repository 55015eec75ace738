/*
 * Exercises the local player's weapons inside a match: firing, reloading, the zoom and crosshair
 * colour when aiming, hit marks, recovery from recoil, switching weapons by key and wheel, the
 * weapon shop with its upgrades, grenades and the flashlight. Input is simulated through
 * Game.Execute commands, with a key press sent as a down followed by an up, and time is advanced
 * in frames or seconds. Several tests freeze a commander 6 units from the player so shots and
 * blasts have a fixed target.
 */
using System.Linq;
using Host;
using Solrovik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public sealed class WeaponTests : GameTest
    {
        /// <summary>
        /// Each test enters a new match from the main menu and waits 10 frames before its input
        /// starts.
        /// </summary>
        public WeaponTests()
        {
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 10");
        }

        private static PlayerController Player => NetworkGameController.LocalPlayerController;

        /// <summary>
        /// Sends the down and the up command one after the other, with no frames command between
        /// them.
        /// </summary>
        private void Press(string key)
        {
            Game.Execute($"key {key} down");
            Game.Execute($"key {key} up");
        }

        /// <summary>
        /// Tab toggles the shop, so opening and closing both press it. The 15 frames let the
        /// interface appear before its buttons are clicked.
        /// </summary>
        private void OpenShop()
        {
            Press("Tab");
            Game.Execute("frames 15");
        }

        /// <summary>
        /// The waits on both sides of the closing Tab keep the next input from arriving while the
        /// shop is still open.
        /// </summary>
        private void CloseShop()
        {
            Game.Execute("frames 15");
            Press("Tab");
            Game.Execute("frames 2");
        }

        /// <summary>
        /// Items are clicked by the name of their child object under the list's content, so the
        /// name must match that object exactly.
        /// </summary>
        private void Buy(string item) => Game.Execute($"click Canvas/WeaponShop/Interface/List/Content/{item}/Buy");

        [Fact]
        public void ShootingSpendsARoundAndFiresABulletAndReloadRefills()
        {
            Press("Mouse0");
            // After one shot the secondary holds 11 rounds and exactly one bullet exists. The HUD
            // counter shows 11 only after a few frames.
            Assert.Equal(11, Player.CurrentWeapon.CurrentAmmunition);
            Assert.Single(Object.FindObjectsOfType<Bullet>());
            Game.Execute("frames 5");
            Assert.Equal("11", TextAt("Canvas/HUD/Secondary/Rounds"));

            Press("R");
            Game.Execute("seconds 2");
            // A reload brings the clip back to 12, one more than after the shot.
            Assert.Equal(12, Player.CurrentWeapon.CurrentAmmunition);
            // Levelling the body's pitch keeps the next shot aimed at the commander placed 6 units
            // along z.
            Player.GetComponent<MouseLook>().RotationX = 0f;

            var commander = Object.FindObjectOfType<CommanderController>();
            commander.Agent.enabled = false;
            commander.transform.position = new Vector3(Player.transform.position.x, 0f, Player.transform.position.z + 6f);
            var health = commander.CurrentHealth;
            Press("Mouse0");
            Game.Execute("frames 10");
            Assert.True(commander.CurrentHealth < health);

            // With the shop open the click goes to the shop, so the count stays at the 11 left by
            // the last shot.
            OpenShop();
            Press("Mouse0");
            Assert.Equal(11, Player.CurrentWeapon.CurrentAmmunition);
        }

        [Fact]
        public void AimingZoomsAndShowsTheCrosshairUntilReleased()
        {
            Game.Execute("key Mouse1 down");
            Game.Execute("frames 15");
            // Holding the right button narrows the field of view from 60 to 40 and shows the rifle
            // crosshair. Releasing it restores 60 and hides the crosshair.
            Assert.Equal(40f, Player.MainCamera.fieldOfView);
            Assert.True(Player.CanvasContext.AutomatocRifleCrosshair.activeSelf);
            Game.Execute("key Mouse1 up");
            Game.Execute("frames 15");
            Assert.Equal(60f, Player.MainCamera.fieldOfView);
            Assert.False(Player.CanvasContext.AutomatocRifleCrosshair.activeSelf);

            var crosshair = Host.Game.Find("Canvas/HUD/Crosshair/Right").GetComponent<Image>();
            var look = GameObject.Find("[LocalPlayer]/CameraRoot").GetComponent<MouseLook>();
            // With the camera pitched to -80 no enemy is under the crosshair, so it stays white.
            // Levelling the camera with the commander ahead turns it red.
            look.RotationY = -80f;
            Game.Execute("frames 2");
            Assert.Equal(Color.white, crosshair.color);
            look.RotationY = 0f;
            var commander = Object.FindObjectOfType<CommanderController>();
            commander.Agent.enabled = false;
            commander.transform.position = new Vector3(Player.transform.position.x, 0f, Player.transform.position.z + 6f);
            Game.Execute("frames 2");
            Assert.Equal(Color.red, crosshair.color);
            // A weapon without a muzzle flash shoots all the same.
            Player.CurrentWeapon.Set("_muzzleFlashEffect", null);
            Press("Mouse0");
            // Firing spreads the crosshair, pushing its right arm more than 10 units out.
            Assert.True(((RectTransform)crosshair.transform).anchoredPosition.x > 10f);

            // The barrel can be damaged but is no target.
            Player.GetComponent<MouseLook>().RotationX = -50.71f;
            // These two angles point the view at the barrel from the player's spot, where the
            // crosshair must stay white.
            look.RotationY = 2.42f;
            Game.Execute("frames 2");
            Assert.Equal(Color.white, crosshair.color);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AHitOnAnEnemyPlaysTheHitMarkWhiteAndAKillRed()
        {
            var commander = Object.FindObjectOfType<CommanderController>();
            commander.Agent.enabled = false;
            commander.transform.position = new Vector3(Player.transform.position.x, 0f, Player.transform.position.z + 6f);
            var hit = Host.Game.Find("Canvas/HUD/Crosshair/Hit");
            Press("Mouse0");
            Game.Execute("frames 10");
            Assert.True(hit.GetComponent<Animation>().isPlaying);
            Assert.Equal(Color.white, hit.GetComponent<Image>().color);
            // Leaving one health point makes the next shot a kill, which turns the hit mark red
            // instead of white.
            commander.TakeDamage(new Damage(commander.CurrentHealth - 1));
            Press("Mouse0");
            Game.Execute("frames 10");
            Assert.Equal(Color.red, hit.GetComponent<Image>().color);
        }

        [Fact]
        public void AfterABurstTheViewComesBackByItsKick()
        {
            Press("Main Weapon Select");
            Game.Execute("seconds 1");
            var camera = GameObject.Find("[LocalPlayer]/CameraRoot").GetComponent<MouseLook>();
            var body = Player.GetComponent<MouseLook>();
            // The camera's RotationY and the body's RotationX from before the burst are the view
            // that must come back.
            var view = (camera.RotationY, body.RotationX);
            Game.Execute("key Mouse0 down");
            // Holding fire for 34 frames leaves 24 rounds in the main weapon and kicks the camera
            // more than 5 degrees off.
            Game.Execute("frames 34");
            Game.Execute("key Mouse0 up");
            Assert.Equal(24, Player.CurrentWeapon.CurrentAmmunition);
            Assert.True(camera.RotationY < view.Item1 - 5f);
            Game.Execute("seconds 0.5");
            // Half a second after release both angles are back to two decimal places.
            Assert.Equal(view.Item1, camera.RotationY, 2);
            Assert.Equal(view.Item2, body.RotationX, 2);
        }

        [Fact]
        public void SelectButtonsAndTheWheelSwitchWeapons()
        {
            Press("Main Weapon Select");
            Game.Execute("frames 5");
            Assert.Equal("Killer", Player.CurrentWeapon.name);
            Assert.True(GameObject.Find("[LocalPlayer]/Model/WeaponContainer") == null);
            Assert.True(Player.GetComponent<PlayerInfo>().Weapons[1].activeSelf);
            Assert.Equal(new Color(1, 1, 1, 1), Host.Game.Find("Canvas/HUD/Main").GetComponent<Image>().color);
            Press("Secondary Weapon Select");
            Game.Execute("frames 5");
            Assert.Equal("Samurai", Player.CurrentWeapon.name);

            OpenShop();
            Buy("Killer");
            CloseShop();
            // Scrolling while the right button is held must not switch weapons. Only the scroll
            // after release changes to the newly bought Killer.
            Game.Execute("key Mouse1 down");
            Game.Execute("axis Mouse ScrollWheel 1");
            Game.Execute("axis Mouse ScrollWheel 0");
            Game.Execute("key Mouse1 up");
            Game.Execute("frames 15");
            Game.Execute("axis Mouse ScrollWheel 1");
            Game.Execute("axis Mouse ScrollWheel 0");
            Game.Execute("seconds 1");
            Assert.Equal("Killer", Player.CurrentWeapon.name);

            // With no weapon in hand, as the selector leaves a player whose start weapons are
            // unknown, its start still wears the secondary weapon.
            Player.CurrentWeapon.gameObject.SetActive(false);
            Object.FindObjectOfType<WeaponSelector>().Initialize();
            Assert.Equal("Samurai", Player.CurrentWeapon.name);
            Assert.True(Player.CurrentWeapon.gameObject.activeSelf);
        }

        [Fact]
        public void TheWeaponShopSellsWhatMoneyCovers()
        {
            OpenShop();
            // The open shop locks player control and shows the cursor.
            Assert.True(Player.IsControlLocked);
            Assert.True(Cursor.visible);
            var money = PlayerState.Instance.PlayerMoney;
            // Money does not cover the Sniper, so nothing is spent. The Killer costs 800.
            Buy("Sniper");
            Assert.Equal(money, PlayerState.Instance.PlayerMoney);
            Buy("Killer");
            Assert.Equal(money - 800, PlayerState.Instance.PlayerMoney);
            Game.Execute("click Canvas/WeaponShop/Interface/Headers/Upgrades");
            // The Upgrades header scrolls the list content to y 400.
            Assert.Equal(new Vector2(0f, 400f), ((RectTransform)Host.Game.Find("Canvas/WeaponShop/Interface/List/Content").transform).anchoredPosition);
            // A second purchase of the Killer still ends with it as the weapon in hand.
            Buy("Killer");
            Assert.Equal("Killer", Player.CurrentWeapon.name);
        }

        [Fact]
        public void UpgradesRaiseAndRefillForTheirCost()
        {
            OpenShop();
            var money = PlayerState.Instance.PlayerMoney;
            Buy("MaxCartridges");
            // MaxCartridges raises the clip size to 14. MaxHealth raises maximum health to 120,
            // and the two upgrades cost 900 together.
            Assert.Equal(14, Player.CurrentWeapon.MaxAmmunitionInClip);
            Buy("MaxHealth");
            Assert.Equal(120, PlayerState.Instance.MaxHealth);
            Assert.Equal(money - 900, PlayerState.Instance.PlayerMoney);
            // The Health item is greyed out. Buying it leaves current health at 100 and money at
            // 900 below the start.
            Assert.Equal(Color.gray, Host.Game.Find("Canvas/WeaponShop/Interface/List/Content/Health/Buy/Label").GetComponent<Image>().color);
            Buy("Health");
            Assert.Equal(100, PlayerState.Instance.CurrentHealth);
            Assert.Equal(money - 900, PlayerState.Instance.PlayerMoney);
        }

        [Fact]
        public void AGrenadeIsThrownWithTheGrenadeKeyAndExplodes()
        {
            Press("G");
            // Without any grenade the G key starts no throw.
            Assert.False(Player.grenadeThrower.IsThrowingNow);

            OpenShop();
            Buy("Grenade");
            CloseShop();
            Press("G");
            Game.Execute("seconds 1.5");
            var grenade = Object.FindObjectOfType<GrenadeController>();
            Assert.Same(PlayerState.Instance, grenade.Owner);
            Assert.False(Player.grenadeThrower.IsThrowingNow);
            // The single grenade bought is used up by the throw.
            Assert.Equal(0, Object.FindObjectOfType<EntityInventoryController>().grenadesNumber);
            var commander = Object.FindObjectOfType<CommanderController>();
            commander.Agent.enabled = false;
            // One unit beside the grenade keeps the commander inside the blast. The damage must be
            // partial, between 1 and 99.
            commander.transform.position = grenade.transform.position + Vector3.right;
            var health = commander.CurrentHealth;
            Game.Execute("seconds 3");
            // Three seconds later the grenade object no longer exists.
            Assert.Null(Object.FindObjectOfType<GrenadeController>());
            Assert.InRange(health - commander.CurrentHealth, 1, 99);
        }

        [Fact]
        public void TheFlashlightSwitchesOnAndOff()
        {
            Press("F");
            // Both IsTernOn and the Light component's enabled flag follow each press of F.
            Assert.True(Player.Flashlight.IsTernOn);
            Assert.True(Player.Flashlight.GetComponent<Light>().enabled);
            Press("F");
            Assert.False(Player.Flashlight.IsTernOn);
        }
    }
}
