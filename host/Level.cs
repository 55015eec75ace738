/*
 * Builds a level scene and the player prefab entirely from code. Build lays out the ground, a
 * trigger under it, stairs, three flags with two building places each, traps and ambient objects.
 * It then adds the scene managers, the HUD with its result screens, and the pause, info, weapon,
 * bot and building shop windows, filling each component's fields through chained Set calls. Each
 * object is created before anything that looks it up or binds to it. Player assembles the
 * character with its cameras, grenade thrower and three first-person weapons made by Weapon, and
 * borrows Npcs.HitBox for its hit boxes.
 */
using System.Linq;
using Photon.Pun;
using RootMotion.Demos;
using RootMotion.FinalIK;
using Solrovik;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The level scene and the player prefab.
    /// </summary>
    public static class Level
    {
        /// <summary>
        /// Flags: the player's start flag and two enemy flags, on a ground 100 m across with a
        /// falling-prevention trigger under it, and stairs beside the start flag.
        /// </summary>
        /// <remarks>The test level also has a key that stops time.</remarks>
        public static void Build(Assets assets, Transform canvas, bool isTestLevel)
        {
            // The box is 1 m thick and centered at y -0.5, so its top face lies at y 0. Flags, the
            // mine, the grinder and the door all stand at that height.
            var ground = Host.Build.Object("Ground", null, typeof(BoxCollider));
            ground.GetComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            var fall = Host.Build.Object("FallingPrevention", null, typeof(BoxCollider), typeof(FallingPreventionTrigger));
            // Centered at y -3 with a height of 2, this trigger spans y -4 to -2, just under the
            // ground. At 400 m across it reaches well past the ground's 100 m edges.
            fall.transform.position = new Vector3(0f, -3f, 0f);
            fall.GetComponent<BoxCollider>().size = new Vector3(400f, 2f, 400f);
            fall.GetComponent<BoxCollider>().isTrigger = true;
            // A mask value of 1 selects only layer 0, Unity's Default layer. The ground is given
            // no other layer here.
            fall.GetComponent<FallingPreventionTrigger>().Set("_groundLayer", (LayerMask)1);
            var stairs = Host.Build.Object("Stairs", null, typeof(BoxCollider), typeof(BuildingState), typeof(StairsController));
            stairs.transform.position = new Vector3(6f, 0f, 2f);
            stairs.GetComponent<BoxCollider>().isTrigger = true;
            // The 12 m tall trigger is raised by half its height through its center, so it spans y
            // 0 to 12 above the stairs' base at (6, 0, 2).
            stairs.GetComponent<BoxCollider>().size = new Vector3(2f, 12f, 2f);
            stairs.GetComponent<BoxCollider>().center = new Vector3(0f, 6f, 0f);
            // The arguments are name, point index, starting owner and position. Owners 1 to 3 give
            // each flag a different owner. Only owner 1 makes a main base, so Flag1 at the origin
            // is the start flag.
            Flag("Flag1", 0, 1, new Vector3(0f, 0f, 0f), assets.Marker);
            Flag("Flag2", 1, 2, new Vector3(40f, 0f, 0f), assets.Marker);
            Flag("Flag3", 2, 3, new Vector3(0f, 0f, 40f), assets.Marker);
            // The flags must already exist, because GameObject.Find looks them up by name. Each
            // flag gets two building places at local offsets (6, 0, -4) and (-6, 0, -4), which
            // makes six in all.
            foreach (var flag in new[] { "Flag1", "Flag2", "Flag3" })
            {
                BuildingPlace(GameObject.Find(flag).GetComponent<Flag>(), new Vector3(6f, 0f, -4f));
                BuildingPlace(GameObject.Find(flag).GetComponent<Flag>(), new Vector3(-6f, 0f, -4f));
            }
            Traps(assets);
            Ambience();
            Host.Build.Add<InputController>("InputController");
            // Each Set call fills one named field and returns the same component, so a single
            // expression can fill several fields.
            Host.Build.Add<GamePointsCounter>("GamePointsCounter").Set("_pointsPerSecond", 1).Set("_roundTime", 600f);
            // The GameManager is created before the result screens because their Results buttons
            // bind to game.DisplayResult.
            var game = Host.Build.Add<GameManager>("GameManager");
            game.delayBeforeVictoryScreen = 2f;
            Host.Build.Add<WindowManager>("WindowManager");
            Host.Build.Object("SceneCamera", null, typeof(Camera), typeof(SceneCameraSearch)).SetActive(false);

            // One HUD object carries the inventory, weapon selector, window controller and canvas
            // context, so each GetComponent below is called on hud.
            var hud = Host.Build.Object("HUD", canvas, typeof(RectTransform), typeof(HUDController), typeof(WindowController), typeof(GameplayCanvasContext),
                typeof(EntityInventoryController), typeof(WeaponSelector));
            var inventory = hud.GetComponent<EntityInventoryController>();
            // The Secondary slot is built before Main, so it comes first among the HUD's children.
            inventory.secondaryWeaponState = Slot("Secondary", hud.transform);
            inventory.mainWeaponState = Slot("Main", hud.transform);
            hud.GetComponent<WeaponSelector>().inventory = inventory;
            hud.GetComponent<WindowController>().defaultWindow = true;
            // Each name becomes a hidden panel holding a Results button. Index 0 is the win screen
            // and index 1 the lose screen, the same order in which they go to the GameManager and
            // the HUDController. Only the lose screen gets an Animator, driven by the defeat
            // controller.
            var screens = new[] { "_winScreen", "_loseScreen" }.Select(screen =>
            {
                var panel = Host.Build.Panel(screen, canvas, false);
                Host.Build.Button("Results", panel, game.DisplayResult);
                return panel.gameObject;
            }).ToArray();
            screens[1].AddComponent<Animator>().runtimeAnimatorController = assets.DefeatController;
            game.victoryScreen = screens[0];
            game.defeatScreen = screens[1];
            // The results panel starts hidden, and its Kills and Money texts go to the
            // GameManager.
            var results = Host.Build.Panel("Results", canvas, false);
            game.statisticWindow = results.gameObject;
            game.killScoreText = Host.Build.Text("Kills", results);
            game.getRewardText = Host.Build.Text("Money", results);
            // The connection group lives under the HUD and holds hidden Connected and Disconnected
            // panels, each with a Name text. These panels, the player row prefab and a Players
            // panel all go to the canvas context.
            var connection = Host.Build.Object("Connection", hud.transform, typeof(RectTransform), typeof(CanvasGroup));
            var joined = Host.Build.Panel("Connected", connection.transform, false);
            var left = Host.Build.Panel("Disconnected", connection.transform, false);
            hud.GetComponent<GameplayCanvasContext>().Set("_connectionPlayersCanvasGroup", connection.GetComponent<CanvasGroup>())
                .Set("_connectedPlayerTextElement", joined.gameObject).Set("_connectedPlayerNameText", Host.Build.Text("Name", joined))
                .Set("_disconnectedPlayerTextElement", left.gameObject).Set("_disconnectedPlayerNameText", Host.Build.Text("Name", left))
                .Set("_connectedPlayerUIPrefab", assets.PlayerRow).Set("_showConnectedPlayersUIElements", Host.Build.Panel("Players", hud.transform).gameObject);
            hud.GetComponent<HUDController>().Set("_winScreen", screens[0]).Set("_loseScreen", screens[1])
                .Set("_flagElementPrefab", assets.FlagElement)
                .Set("_pointsElementPrefab", assets.PointsElement)
                .Set("_flagSprites", Enumerable.Range(1, 3).Select(i => new Sprite { name = $"Flag{i}" }).ToArray())
                .Set("_botIcons", Enumerable.Range(1, 7).Select(i => Host.Build.Object($"BotIcon{i}", hud.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToArray())
                .Set("_botFillableIcons", Enumerable.Range(1, 7).Select(i => Host.Build.Object($"BotFill{i}", hud.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToArray());
            // The screens and marks that the code turns on start hidden.
            foreach (var (component, field) in new (Component, string)[] { (hud.GetComponent<HUDController>(), "_temporaryDeathScreen"), (hud.GetComponent<HUDController>(), "_interactivePrompt"),
                (hud.GetComponent<GameplayCanvasContext>(), "_auromaticRifleCrosshair"), (hud.GetComponent<GameplayCanvasContext>(), "_sniperCrosshair") })
                component.Set(field, Host.Build.Panel(field, hud.transform, false).gameObject);
            // The bot shop is built here with only the canvas, so it depends on nothing created
            // above.
            BotShop(canvas);
            // The pause menu opens on Escape. Its hidden Menu panel goes to PauseMenuController as
            // menuInterface.
            var pause = Host.Build.Object("PauseMenu", canvas, typeof(RectTransform), typeof(PauseMenuController), typeof(WindowController));
            var pauseWindow = pause.GetComponent<WindowController>();
            pauseWindow.openButton = KeyCode.Escape;
            pauseWindow.singleOpeningWindow = true;
            var pauseMenu = Host.Build.Panel("Menu", pause.transform, false);
            pause.GetComponent<PauseMenuController>().Set("menuInterface", pauseMenu.gameObject);
            // The Exit object carries a Button and a RoomExiterButton. No listener is added to it
            // here.
            Host.Build.Object("Exit", canvas, typeof(RectTransform), typeof(Button), typeof(RoomExiterButton));
            var info = Host.Build.Object("Info", canvas, typeof(RectTransform), typeof(WindowSetActive)).GetComponent<WindowSetActive>();
            info.openButton = KeyCode.I;
            info.window = Host.Build.Panel("Panel", info.transform, false).gameObject;
            var crosshair = Host.Build.Object("Crosshair", hud.transform, typeof(RectTransform), typeof(Crosshair)).GetComponent<Crosshair>();
            // Each tuple is a part name and its unit direction. A part starts 10 units from the
            // center along that direction, and its max offset is 30 along it. For example, Right
            // starts at (10, 0) with a max offset of (30, 0), and Down starts at (0, -10).
            crosshair.crosshairParts = new[] { ("Right", 1f, 0f), ("Left", -1f, 0f), ("Up", 0f, 1f), ("Down", 0f, -1f) }.Select(p =>
            {
                var part = Host.Build.Object(p.Item1, crosshair.transform, typeof(RectTransform), typeof(Image), typeof(CrosshairPart));
                part.GetComponent<RectTransform>().anchoredPosition = new Vector2(p.Item2, p.Item3) * 10f;
                part.GetComponent<CrosshairPart>().Set("_direction", new Vector2(p.Item2, p.Item3)).Set("_maxOffset", new Vector2(p.Item2, p.Item3) * 30f);
                return part.GetComponent<Image>();
            }).ToArray();
            // The hit marker is a separate image under the crosshair with an Animation component.
            crosshair.hitCrosshair = Host.Build.Object("Hit", crosshair.transform, typeof(RectTransform), typeof(Image), typeof(Animation)).GetComponent<Image>();
            var damageType = Host.Build.Object("DamageType", hud.transform, typeof(RectTransform), typeof(DamageTypeController));
            // The damage type display gets an Icon image as its base image.
            damageType.GetComponent<DamageTypeController>()._baseImage = Host.Build.Object("Icon", damageType.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // Only the test level gets the GameTimeStopper, bound to the P key.
            if (isTestLevel)
                Host.Build.Add<GameTimeStopper>("GameTimeStopper").Key = KeyCode.P;

            // The weapon shop is built after the HUD, so the inventory controller it receives
            // already exists.
            WeaponShop(canvas, inventory);
            var miniMap = Host.Build.Object("MiniMap", hud.transform, typeof(RectTransform), typeof(MiniMapController)).GetComponent<MiniMapController>();
            ((RectTransform)miniMap.transform).sizeDelta = new Vector2(200f, 200f);
            miniMap.Set("_map", (RectTransform)Host.Build.Panel("Surface", miniMap.transform)).Set("_mapRadius", 50);
            // The mini map is handed to the HUDController only after its own fields are set.
            hud.GetComponent<HUDController>().Set("_miniMap", miniMap);
            BuildingShop(canvas, assets);

            // Difficulties must hold at least three entries and Players at least one, because
            // indexes 1, 2 and 0 are read.
            Host.Build.Add<NetworkGameController>("NetworkGameController")
                .Set("_baseNetworkGameDifficulty", assets.Difficulties[1])
                .Set("_cooperatibeNetworkGameDifficulty", assets.Difficulties[2])
                .Set("_playerPrefabJohnson", assets.Players[0]);
        }

        /// <summary>
        /// The weapon shop window: a header per weapon group over a scrolled list of the weapons,
        /// then the upgrades.
        /// </summary>
        private static void WeaponShop(Transform canvas, EntityInventoryController inventory)
        {
            var shop = Host.Build.Object("WeaponShop", canvas, typeof(RectTransform), typeof(WeaponShopController), typeof(WindowController));
            var window = shop.GetComponent<WindowController>();
            // Tab both opens and closes this window, because useOpenButtonToCloseWindow is set.
            window.openButton = KeyCode.Tab;
            window.useOpenButtonToCloseWindow = true;
            var ui = Host.Build.Panel("Interface", shop.transform, false);
            var controller = shop.GetComponent<WeaponShopController>();
            controller.shopInterface = ui.gameObject;
            controller.moneyAmountText = Host.Build.Text("Money", ui);
            // The four sprites are passed in the order Buy, Select, CannotBuy, Selected. The
            // colors mark affordable items white and unaffordable ones gray, and the money image
            // green or red.
            controller.buttonSprites = new ButtonStateSprites(new Sprite { name = "Buy" }, new Sprite { name = "Select" }, new Sprite { name = "CannotBuy" }, new Sprite { name = "Selected" },
                new ShopItemsColors { canByeColor = Color.white, canNotByeColor = Color.gray, canByeColorForMoneyImage = Color.green, canNotByeColorForMoneyImage = Color.red });
            // _shopItems starts as an empty list.
            controller.Set("_shopItems", new System.Collections.Generic.List<BaseShopItem>());
            // The ScrollRect scrolls the Content panel, which holds the headers and every item
            // row. The Headers panel outside it keeps the group buttons in place.
            var list = Host.Build.Object("List", ui, typeof(RectTransform), typeof(ScrollRect), typeof(WeaponShopScrollerController));
            var content = (RectTransform)Host.Build.Panel("Content", list.transform);
            list.GetComponent<ScrollRect>().content = content;
            var scroller = list.GetComponent<WeaponShopScrollerController>();
            var headers = Host.Build.Panel("Headers", ui);
            // Each group gets a header panel in the scrolled content, at y 0, -120 or -400, and a
            // button in the fixed Headers panel. Because header is declared inside the loop, each
            // button's lambda captures its own panel and passes it to SelectWeaponHeader.
            foreach (var (group, y) in new[] { ("Secondary", 0f), ("Main", -120f), ("Upgrades", -400f) })
            {
                var header = (RectTransform)Host.Build.Panel(group, content);
                header.anchoredPosition = new Vector2(0f, y);
                Host.Build.Button(group, headers, () => scroller.SelectWeaponHeader(header));
            }
            // The weapon names match those Player gives its weapons. Prices rise from 300 for
            // Samurai to 800 for Killer and 5000 for Sniper.
            WeaponItem(content, "Samurai", WeaponGroups.SecondaryWeapons, 300);
            WeaponItem(content, "Killer", WeaponGroups.MainWeapons, 800);
            WeaponItem(content, "Sniper", WeaponGroups.MainWeapons, 5000);
            // Each pair is an upgrade group and its price. For example, MaxHealth costs 500 and
            // Grenade costs 150.
            foreach (var (group, cost) in new[] { (DefaultShopItemController.BaseShopGroup.MaxHealth, 500), (DefaultShopItemController.BaseShopGroup.MaxArmor, 500),
                (DefaultShopItemController.BaseShopGroup.Health, 200), (DefaultShopItemController.BaseShopGroup.Armor, 200),
                (DefaultShopItemController.BaseShopGroup.MaxCartridges, 400), (DefaultShopItemController.BaseShopGroup.Grenade, 150) })
            {
                // The row object takes the enum value's name, such as MaxArmor.
                var item = Host.Build.Object(group.ToString(), content, typeof(RectTransform), typeof(DefaultShopItemController)).GetComponent<DefaultShopItemController>();
                item.groupName = group;
                item.cost = cost;
                item.button = Host.Build.Button("Buy", item.transform, () => { });
                // The Image is added to the Buy button's own object and kept as buttonImage. A
                // Label image then goes under the button.
                item.buttonImage = item.button.gameObject.AddComponent<Image>();
                Host.Build.Object("Label", item.button.transform, typeof(RectTransform), typeof(Image));
            }
        }

        /// <summary>A building place by a flag: a trigger the player stands in, with the building's preview first.</summary>
        private static void BuildingPlace(Flag flag, Vector3 offset)
        {
            // The number in the name counts every BuildingPlace already in the scene. The six
            // places Build creates are therefore numbered 1 to 6 in creation order across all
            // flags, not per flag.
            var place = Host.Build.Object($"BuildingPlace{GameObject.FindObjectsOfType<BuildingPlace>().Length + 1}", flag.transform, typeof(BoxCollider), typeof(BuildingPlace));
            place.transform.localPosition = offset;
            var trigger = place.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The trigger is a 3 m cube around the place's local offset from the flag.
            trigger.size = new Vector3(3f, 3f, 3f);
            // The Preview panel is created hidden as the place's first child, before the flag
            // reference is set.
            Host.Build.Panel("Preview", place.transform, false);
            place.GetComponent<BuildingPlace>().Set("_flag", flag);
        }

        /// <summary>The building shop window: its start turret and an item per building.</summary>
        private static void BuildingShop(Transform canvas, Assets assets)
        {
            var shop = Host.Build.Object("BuildingShop", canvas, typeof(RectTransform), typeof(BuildingShopController), typeof(WindowController));
            shop.GetComponent<WindowController>().openButton = KeyCode.M;
            var ui = Host.Build.Panel("Interface", shop.transform, false);
            // Turrets[0] becomes the start turret, so Turrets must not be empty. The hidden
            // Interface panel is shared with the shop items below.
            shop.GetComponent<BuildingShopController>().Set("_startTurret", assets.Turrets[0].gameObject).Set("shopInterface", ui.gameObject);
            // Each turret gets one item, named after it, that carries the turret and a TextMeshPro
            // cost text.
            foreach (var turret in assets.Turrets)
            {
                var item = Host.Build.Object(turret.name, ui, typeof(RectTransform), typeof(Button), typeof(BuildingShopItem));
                item.GetComponent<BuildingShopItem>().Set("_objectForSale", turret)
                    .Set("_costText", Host.Build.Object("Cost", item.transform, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            }
        }

        /// <summary>The bot shop window: a button per bot type.</summary>
        private static void BotShop(Transform canvas)
        {
            var shop = Host.Build.Object("BotShop", canvas, typeof(RectTransform), typeof(BotShopController), typeof(WindowController));
            shop.GetComponent<WindowController>().openButton = KeyCode.B;
            var ui = Host.Build.Panel("Interface", shop.transform, false);
            var controller = shop.GetComponent<BotShopController>();
            controller.shopInterface = ui.gameObject;
            controller.moneyAmountText = Host.Build.Text("Money", ui);
            // Enum.GetValues returns the values in ascending numeric order, and Skip(1) drops the
            // first one. Each remaining value gets a row whose Buy button calls that row's BuyBot.
            // The rows are collected into _shopItems.
            controller.Set("_shopItems", System.Enum.GetValues(typeof(BotTypes)).Cast<BotTypes>().Skip(1).Select(type =>
            {
                var item = Host.Build.Object(type.ToString(), ui, typeof(RectTransform), typeof(Image), typeof(BotShopItemController)).GetComponent<BotShopItemController>();
                var button = Host.Build.Button("Buy", item.transform, item.BuyBot);
                // The row's own Image is its background, and a Fill image child becomes its
                // fillable image.
                return item.Set("_botType", type).Set("_button", button).Set("_bgImage", item.GetComponent<Image>())
                    .Set("_fillableImage", Host.Build.Object("Fill", item.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            }).ToList());
        }

        /// <summary>
        /// Builds a shop row for one weapon. Its WeaponItemController gets the weapon's name, group
        /// and cost, a Buy button with its own Image, and a Price text.
        /// </summary>
        private static void WeaponItem(Transform content, string weapon, WeaponGroups group, int cost)
        {
            var item = Host.Build.Object(weapon, content, typeof(RectTransform), typeof(WeaponItemController)).GetComponent<WeaponItemController>();
            item.weaponName = weapon;
            item.weaponGroup = group;
            item.cost = cost;
            item.button = Host.Build.Button("Buy", item.transform, () => { });
            item.button.image = item.button.gameObject.AddComponent<Image>();
            item.priceText = Host.Build.Text("Price", item.transform);
        }

        /// <summary>An inventory slot of the HUD: the weapon's picture, its rounds and the slot's background.</summary>
        private static WeaponState Slot(string name, Transform hud)
        {
            var slot = Host.Build.Object(name, hud, typeof(RectTransform), typeof(Image)).transform;
            // WeaponState receives, in order, the Weapon image, the Rounds text, the Clip text and
            // the slot's own background image.
            return new WeaponState(Host.Build.Object("Weapon", slot, typeof(RectTransform), typeof(Image)).GetComponent<Image>(),
                Host.Build.Text("Rounds", slot), Host.Build.Text("Clip", slot), slot.GetComponent<Image>());
        }

        /// <summary>
        /// A mine, a barrel, a meat grinder with its blades, and a door that opens on interaction.
        /// </summary>
        private static void Traps(Assets assets)
        {
            // The four traps stand at the corners of a 40 m square around the origin: the mine at
            // (20, 20), the barrel at (-20, 20), the grinder at (20, -20) and the door at (-20,
            // -20).
            var mine = Host.Build.Object("Mine", null, typeof(BoxCollider), typeof(BuildingState), typeof(MineController));
            mine.transform.position = new Vector3(20f, 0f, 20f);
            mine.GetComponent<BoxCollider>().isTrigger = true;
            // The mine starts at its maximum health of 10 and deals 80 damage. The barrel has 30
            // health and deals 60. Both reuse the grenade's explosion effect.
            mine.GetComponent<BuildingState>().Set("_maxHealth", 10).Set("_startHealth", 10);
            var mineController = mine.GetComponent<MineController>();
            mineController.explosionEffect = assets.Grenade.explosionEffect;
            mineController.damage = 80;
            var barrel = Host.Build.Object("Barrel", null, typeof(BoxCollider), typeof(BuildingState), typeof(BurrelController));
            // Unlike the mine, the barrel is raised 0.5 m and its collider is not a trigger.
            barrel.transform.position = new Vector3(-20f, 0.5f, 20f);
            barrel.GetComponent<BuildingState>().Set("_maxHealth", 30).Set("_startHealth", 30);
            var barrelController = barrel.GetComponent<BurrelController>();
            barrelController.explosionEffect = assets.Grenade.explosionEffect;
            barrelController.damage = 60;
            var grinder = Host.Build.Object("MeatGrinder", null, typeof(BuildingState), typeof(MeatGrinderController));
            grinder.transform.position = new Vector3(20f, 0f, -20f);
            // The blades are a 3 by 2 by 3 trigger under the grinder. The grinder receives their
            // transform and a rotation speed of 180.
            var blades = Host.Build.Object("Blades", grinder.transform, typeof(BoxCollider), typeof(BladeController));
            blades.GetComponent<BoxCollider>().isTrigger = true;
            blades.GetComponent<BoxCollider>().size = new Vector3(3f, 2f, 3f);
            grinder.GetComponent<MeatGrinderController>().blades = blades.transform;
            grinder.GetComponent<MeatGrinderController>().rotationSpeed = 180f;
            var door = Host.Build.Object("Door", null, typeof(InteractivityController), typeof(DoorController));
            door.transform.position = new Vector3(-20f, 0f, -20f);
            var leaf = Host.Build.Object("Leaf", door.transform, typeof(BoxCollider));
            leaf.GetComponent<BoxCollider>().size = new Vector3(2f, 3f, 0.2f);
            // The leaf is 2 m wide, 3 m tall and 0.2 m thick. Its box is centered at (1, 1.5, 0),
            // so the leaf's own pivot sits on one vertical edge at x 0 and the box reaches to x 2.
            leaf.GetComponent<BoxCollider>().center = new Vector3(1f, 1.5f, 0f);
            door.GetComponent<DoorController>().door = leaf.transform;
            // Interacting with the door raises OnInteractionEvent, which calls SwitchDoor on the
            // same object.
            door.GetComponent<InteractivityController>().OnInteractionEvent.AddListener(door.GetComponent<DoorController>().SwitchDoor);
        }

        /// <summary>Lights that blink and flicker, particles replayed now and then, a lightning, glowing buildings.</summary>
        private static void Ambience()
        {
            var lamp = Host.Build.Object("Lamp", null, typeof(Light), typeof(LightBlinkingController));
            var blinking = lamp.GetComponent<LightBlinkingController>();
            blinking.controlingLight = lamp.GetComponent<Light>();
            // The first curve rises linearly from 0 to 1 over a unit interval. The second falls
            // from 1 to 0.2.
            blinking.curves = new[] { AnimationCurve.Linear(0f, 0f, 1f, 1f), AnimationCurve.Linear(0f, 1f, 1f, 0.2f) };
            var flickering = Host.Build.Object("FlickeringLamp", null, typeof(Light), typeof(LightControl));
            // The on times range from 0.5 to 2 and the off times from 0.1 to 0.5.
            flickering.GetComponent<LightControl>().Set("_light", flickering.GetComponent<Light>())
                .Set("_minLightEnable", 0.5f).Set("_maxLightEnable", 2f).Set("_minLightDisable", 0.1f).Set("_maxLightDisable", 0.5f);
            var sparks = Host.Build.Object("Sparks", null, typeof(ParticleSystem), typeof(ParticleControl));
            // The sparks get a delay range of 1 to 3 and the particle system on the same object.
            sparks.GetComponent<ParticleControl>().Set("particleSystem", sparks.GetComponent<ParticleSystem>()).Set("minDelay", 1).Set("maxDelay", 3);
            var lightning = Host.Build.Object("Lightning", null, typeof(LightningController)).GetComponent<LightningController>();
            lightning.lightningStart = Host.Build.Object("Start", lightning.transform).transform;
            lightning.lightningEnd = Host.Build.Object("End", lightning.transform).transform;
            // The lightning's End point is 4 m above its Start point.
            lightning.lightningEnd.localPosition = new Vector3(0f, 4f, 0f);
            var glowing = Host.Build.Object("GlowingBuilding", null, typeof(BuildingState), typeof(GlowingBuildings)).GetComponent<GlowingBuildings>();
            // The glowing building has one light point, a Window light child.
            glowing.lightPoints = new[] { Host.Build.Object("Window", glowing.transform, typeof(Light)).GetComponent<Light>() };
            Host.Build.Object("Smoke", null, typeof(DestroyableAfterTime)).GetComponent<DestroyableAfterTime>().Set("_destroyDelay", 5f);
            // The Mast is created first inline, and the Vane with NoRotationPart goes under it.
            Host.Build.Object("Vane", Host.Build.Object("Mast", null).transform, typeof(NoRotationPart));
            Host.Build.Add<BuildingAnalysisManager>("BuildingAnalysisManager");
        }

        /// <summary>
        /// Makes a flag as a 10 by 4 by 10 trigger. It has a FlagObject mesh child and a Spawn
        /// point 2 m out on x and z and 1 m up, and its ObjectTracker uses marker.
        /// </summary>
        private static void Flag(string name, int index, int owner, Vector3 position, MarkerDisplayer marker)
        {
            var flag = Host.Build.Object(name, null, typeof(BoxCollider), typeof(Flag), typeof(ObjectTracker));
            flag.transform.position = position;
            var trigger = flag.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(10f, 4f, 10f);
            var mesh = Host.Build.Object("FlagObject", flag.transform, typeof(MeshRenderer));
            var spawn = Host.Build.Object("Spawn", flag.transform);
            spawn.transform.localPosition = new Vector3(2f, 1f, 2f);
            flag.GetComponent<ObjectTracker>().Set("_objectType", TrackableObjects.Flag).Set("_markerPrefab", marker);
            // Every flag yields 5 money per second and has equal up and down speeds of 0.1.
            // _isMainBase is true only when the owner is 1.
            flag.GetComponent<Flag>().Set("_flagObject", mesh.transform).Set("_spawnObject", spawn.transform)
                .Set("_pointIndex", index).Set("_startingOwner", owner).Set("_moneyPerSecond", 5)
                .Set("_speedPerUnitDown", 0.1f).Set("_speedPerUnitUp", 0.1f).Set("_isMainBase", owner == 1);
        }

        /// <summary>A first-person weapon under the arms, with its sounds, HUD slot and data assets.</summary>
        private static ShootingWeaponBehaviour Weapon(string name, int index, Transform arms, Assets assets, int clip, int damage)
        {
            // The weapon object carries its shooting behaviour, info, sound manager, UI and
            // AudioSource. It is parented under the arms.
            var weapon = Host.Build.Object(name, arms, typeof(AudioSource), typeof(ShootingWeaponBehaviour), typeof(WeaponInfo), typeof(WeaponSoundManager), typeof(WeaponUI));
            var info = weapon.GetComponent<WeaponInfo>();
            info.weaponName = name;
            info.WeaponIndex = index;
            // At 44100 Hz, 11025 samples make a quarter-second mono clip. The same clip serves as
            // the shot, reload and get-weapon sound.
            var shot = AudioClip.Create(name + "Shot", 11025, 1, 44100, false);
            weapon.GetComponent<WeaponSoundManager>().Set("shotClip", shot).Set("_reloadClip", shot).Set("_getWeaponClip", shot).Set("_audioSource", weapon.GetComponent<AudioSource>());
            var muzzle = Host.Build.Object("Muzzle", weapon.transform);
            muzzle.transform.localPosition = new Vector3(0f, 0f, 1f);
            // Index 0 gets Pistol and all other indexes get Auto, and Player later turns index 2
            // into a Sniper. The mask ~(1 << BULLET_LAYER) includes every layer except the bullet
            // layer. The Muzzle point 1 m ahead serves as both bullet spawn points, and both
            // ammunition counts start at clip.
            return weapon.GetComponent<ShootingWeaponBehaviour>()
                .Set("_weaponIndex", index).Set("_gunType", index == 0 ? ShootingWeaponBehaviour.GunTypes.Pistol : ShootingWeaponBehaviour.GunTypes.Auto)
                .Set("_weaponSpreadData", assets.Spread).Set("_weaponAimPreset", assets.AimPreset).Set("_weaponBodyPositionPreset", assets.BodyPosition)
                .Set("_crosshairType", CrosshairTypes.AutomaticRifle).Set("_rayHitLayers", (LayerMask)~(1 << Assets.BULLET_LAYER)).Set("_aimingTimer", 0.2f)
                .Set("_maxAmmunitionInClip", clip).Set("CurrentAmmunition", clip).Set("_bulletSpawnPoint", muzzle.transform).Set("_bulletAimingSpawnPoint", muzzle.transform)
                .Set("_bulletPrefab", assets.Bullet).Set("_bulletDamage", damage).Set("_bulletForce", 2000).Set("_bulletAmount", 1).Set("_bulletMaxDistance", 200);
        }

        /// <summary>The player as NetworkGameController instantiates it.</summary>
        public static GameObject Player(string name, Assets assets)
        {
            // The single object carries networking, movement, look, state, tracking, NPC spawning
            // and the weapon list.
            var player = Host.Build.Object(name, null, typeof(PhotonView), typeof(CharacterController), typeof(Rigidbody), typeof(AudioSource), typeof(ObjectTracker),
                typeof(MouseLook), typeof(PlayerState), typeof(PlayerController), typeof(PlayerInfo), typeof(PlayerMovement),
                typeof(NpcSpawnerController), typeof(WeaponInfoContainer));
            // The player's NpcSpawnerController uses the same mask and 5 m distance as the
            // commander's in Npcs.
            player.GetComponent<NpcSpawnerController>().Set("_layerMask", Assets.SCANNED).Set("_distanceToSpawnNear", 5f);
            player.tag = TagManager.Player;
            player.GetComponent<ObjectTracker>().Set("_objectType", TrackableObjects.Player).Set("_markerPrefab", assets.Marker);
            player.layer = Assets.UNIT_LAYER;
            player.GetComponent<Rigidbody>().isKinematic = true;
            // The body hit box is centered on the player, 1.8 m tall with a multiplier of 1. The
            // head box is 0.7 m up, 0.4 m tall, with a multiplier of 2.
            Npcs.HitBox("Body", player.transform, HitBoxController.DamagePart.Body, Vector3.zero, 0.4f, 1.8f, 1f);
            Npcs.HitBox("Head", player.transform, HitBoxController.DamagePart.Head, new Vector3(0f, 0.7f, 0f), 0.2f, 0.4f, 2f);
            // Look is split between two MouseLooks. The player object turns horizontally and
            // CameraRoot turns vertically.
            player.GetComponent<MouseLook>().lookAxis = MouseLook.LookAxes.Horizontal;

            var cameraRoot = Host.Build.Object("CameraRoot", player.transform, typeof(Animator), typeof(AnimationRootReciever), typeof(MouseLook));
            cameraRoot.transform.localPosition = new Vector3(0f, 0.7f, 0f);
            cameraRoot.GetComponent<MouseLook>().lookAxis = MouseLook.LookAxes.Vertical;
            var rootAnimator = cameraRoot.GetComponent<Animator>();
            rootAnimator.runtimeAnimatorController = assets.RootController;
            // The root animator gets its controller but starts disabled.
            rootAnimator.enabled = false;
            var mainCamera = Host.Build.Object("MainCamera", cameraRoot.transform, typeof(Camera), typeof(AudioListener), typeof(InteractiveObjectSearcher));
            mainCamera.tag = "MainCamera";
            Host.Build.Object("Flashlight", mainCamera.transform, typeof(Light), typeof(FlashlightController));
            var thrower = Host.Build.Object("GrenadeThrower", mainCamera.transform, typeof(Animator), typeof(AudioSource), typeof(GrenadeThrower));
            thrower.GetComponent<Animator>().runtimeAnimatorController = assets.ThrowController;
            var hand = Host.Build.Object("Hand", thrower.transform);
            var throwPoint = Host.Build.Object("GrenadePoint", hand.transform);
            throwPoint.transform.localPosition = new Vector3(0.3f, 0f, 1f);
            var grenadeThrower = thrower.GetComponent<GrenadeThrower>();
            grenadeThrower.grenageSpawnPoint = throwPoint.transform;
            grenadeThrower.grenadePrefab = assets.Grenade;
            grenadeThrower.throwForce = 400f;
            grenadeThrower.audioSource = thrower.GetComponent<AudioSource>();
            // The grenade thrower is fully wired, with a throw force of 400 and a spawn point 0.3
            // m right and 1 m ahead, then left inactive.
            thrower.SetActive(false);
            var weaponCamera = Host.Build.Object("WeaponCamera", cameraRoot.transform, typeof(Camera));
            var arms = Host.Build.Object("Arms", weaponCamera.transform, typeof(Animator), typeof(AnimationEventBehaviour));
            arms.GetComponent<Animator>().runtimeAnimatorController = assets.ArmsController;
            arms.GetComponent<AnimationEventBehaviour>().Set("_isCallingEvents", true);
            // The arguments are name, index, arms, assets, clip size and damage: Samurai 12 and
            // 25, Killer 30 and 20, Sniper 5 and 90. Only Killer stays active after the next
            // lines.
            var weapons = new[] { Weapon("Samurai", 0, arms.transform, assets, 12, 25), Weapon("Killer", 1, arms.transform, assets, 30, 20), Weapon("Sniper", 2, arms.transform, assets, 5, 90) };
            weapons[0].gameObject.SetActive(false);
            weapons[2].gameObject.SetActive(false);
            // Sniper replaces the AutomaticRifle crosshair and Auto type that Weapon gave it.
            weapons[2].Set("_crosshairType", CrosshairTypes.Sniper).Set("_gunType", ShootingWeaponBehaviour.GunTypes.Sniper);
            foreach (var weapon in weapons)
                weapon.Set("_mainCamera", mainCamera.GetComponent<Camera>()).Set("_weaponCamera", weaponCamera.GetComponent<Camera>());
            // The list order follows the weapons array, so position 0, 1 and 2 matches each
            // WeaponIndex.
            player.GetComponent<WeaponInfoContainer>().weapons = weapons.Select(w => w.GetComponent<WeaponInfo>()).ToList();
            var bloodCamera = Host.Build.Object("BloodCamera", cameraRoot.transform, typeof(Camera), typeof(BloodScreen), typeof(BloodContainer));
            bloodCamera.GetComponent<BloodScreen>().bloodMaterial = new Material(Shader.Find("Blood"));

            var model = Host.Build.Object("Model", player.transform, typeof(Animator), typeof(AnimationEventBehaviour), typeof(AimIK), typeof(LimbIK), typeof(SecondHandOnGun));
            model.GetComponent<Animator>().runtimeAnimatorController = assets.BodyController;
            model.GetComponent<AnimationEventBehaviour>().Set("_isCallingEvents", true);
            var mesh = Host.Build.Object("Mesh", model.transform, typeof(SkinnedMeshRenderer));
            var weaponContainer = Host.Build.Object("WeaponContainer", model.transform);
            // The third-person weapon objects share names with the first-person ones and go to
            // PlayerInfo as _charWeapons.
            var thirdPersonWeapons = new[] { "Samurai", "Killer", "Sniper" }.Select(w => Host.Build.Object(w, weaponContainer.transform)).ToArray();

            // At 44100 Hz, 22050 samples make a half-second clip. One clip fills the walk, sprint,
            // crouch and jump arrays.
            var clips = new[] { AudioClip.Create("Step", 22050, 1, 44100, false) };
            player.GetComponent<PlayerMovement>().Set("cameraRoot", cameraRoot.GetComponent<MouseLook>()).Set("audioSource", player.GetComponent<AudioSource>())
                .Set("walkClips", clips).Set("sprintClips", clips).Set("crouchClips", clips).Set("jumpClips", clips)
                .Set("_dashForce", 20f).Set("_dashTime", 0.2f).Set("_dashCooldown", 2f);
            // The crosshair reaction layers use the same all-but-bullets mask as the weapons'
            // rays.
            player.GetComponent<PlayerController>()
                .Set("_mainCamera", mainCamera.GetComponent<Camera>()).Set("_weaponCamera", weaponCamera.GetComponent<Camera>())
                .Set("_bloodCamera", bloodCamera.GetComponent<Camera>()).Set("_audioListener", mainCamera.GetComponent<AudioListener>())
                .Set("grenadeThrower", grenadeThrower).Set("_crosshairReactionLayers", (LayerMask)~(1 << Assets.BULLET_LAYER));
            player.GetComponent<PlayerInfo>().Set("_charModel", model).Set("_charMeshes", new[] { mesh }).Set("_localWeaponCamera", weaponCamera)
                .Set("_localMainCamera", mainCamera).Set("_localBloodCamera", bloodCamera).Set("_charWeaponContainer", weaponContainer)
                .Set("_charWeapons", thirdPersonWeapons);
            // On death, the arms and the weapon container are the objects to disable. Regain
            // begins after 3, restoring health at 5 and armor at 10 per second.
            player.GetComponent<PlayerState>().Set("_characterName", "Johnson").Set("_handsToDisableWhileDead", arms).Set("_weaponToDisableWhileDead", weaponContainer)
                .Set("_timeBeforeRegain", 3).Set("_healthRegaintPerSecond", 5).Set("_armorRegainPerSecond", 10)
                .Set("cameraToShake", mainCamera.GetComponent<Camera>()).Set("audioSource", player.GetComponent<AudioSource>());
            return player;
        }
    }
}
