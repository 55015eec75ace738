/*
 * Builds in memory the prefabs, animator controllers, mixer, music and data assets that the scenes
 * reference, then registers the shared data assets under their type names. Auto-property
 * initializers run before the constructor body, so the controllers, weapon data, mixer, music and
 * difficulties already exist when it starts. The constructor assembles the projectile, player, HUD
 * and row prefabs and passes itself to the Npcs builders. It fills the blank references of a fixed
 * list of prefabs through Build.FillPlaceholders, then registers TeamsData, BotThoughtsData and
 * NetworkPrefabsHolder, which point back at those prefabs.
 */
using System.Linq;
using Solrovik;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;

namespace Host
{
    /// <summary>
    /// The project's assets that scenes point at: prefabs, the mixer, music and data assets.
    /// </summary>
    public sealed class Assets
    {
        /// <summary>
        /// Each prefab is finished before anything that points at it is built. Engine.MakingAssets
        /// stays raised for the prefab and placeholder work and is lowered before the Resources
        /// registrations.
        /// </summary>
        public Assets()
        {
            Engine.MakingAssets = true;
            Marker = Build.Object("Marker", null, typeof(RectTransform), typeof(Image), typeof(MarkerDisplayer)).GetComponent<MarkerDisplayer>();
            // The bullet gets a 0.05 radius sphere, a rigidbody without gravity and BULLET_LAYER.
            // The grenade below keeps gravity and its default layer.
            Bullet = Build.Object("Bullet", null, typeof(SphereCollider), typeof(Rigidbody), typeof(Bullet)).GetComponent<Bullet>();
            Bullet.GetComponent<SphereCollider>().radius = 0.05f;
            Bullet.GetComponent<Rigidbody>().useGravity = false;
            Bullet.gameObject.layer = BULLET_LAYER;
            Grenade = Build.Object("Grenade", null, typeof(SphereCollider), typeof(Rigidbody), typeof(GrenadeController)).GetComponent<GrenadeController>();
            Grenade.GetComponent<SphereCollider>().radius = 0.1f;
            // The explosion is its own root object holding only a particle system. The shell
            // reuses this same object instead of getting one of its own.
            Grenade.explosionEffect = Build.Object("Explosion", null, typeof(ParticleSystem));
            Grenade.detonationTime = 3f;
            // The shell copies the bullet's setup (no gravity, bullet layer) but takes the
            // grenade's 0.1 radius.
            Shell = Build.Object("Shell", null, typeof(SphereCollider), typeof(Rigidbody), typeof(ExplodingShell)).GetComponent<ExplodingShell>();
            Shell.GetComponent<SphereCollider>().radius = 0.1f;
            Shell.GetComponent<Rigidbody>().useGravity = false;
            Shell.gameObject.layer = BULLET_LAYER;
            Shell.explosionEffect = Grenade.explosionEffect;
            // Element 0 comes from Level.Player, and the other three are empty objects that carry
            // only a name. The array is later registered as the network prefabs, and Game's spawn
            // command instantiates by the name of element 0.
            Players = new[] { Level.Player("Johnson", this) }.Concat(new[] { "Alice", "Margo", "Michael" }.Select(name => new GameObject(name))).ToArray();
            FlagElement = Build.Object("FlagElement", null, typeof(RectTransform), typeof(PointPossessionUI));
            // Set writes the component's serialized fields by name, private ones included. Each
            // image is created as a child of the element, so the element and its parts form one
            // hierarchy.
            FlagElement.GetComponent<PointPossessionUI>().Set("_background", Image("Background", FlagElement)).Set("_icon", Image("Icon", FlagElement)).Set("_frame", Image("Frame", FlagElement));
            PointsElement = Build.Object("PointsElement", null, typeof(RectTransform), typeof(PlayerPointsProgressUI));
            // This text is a TextMeshPro component, unlike the room and player rows, which get
            // UGUI Text from Build.Text.
            PointsElement.GetComponent<PlayerPointsProgressUI>().Set("_background", Image("Background", PointsElement))
                .Set("_text", Build.Object("Text", PointsElement.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            RoomRow = Build.Object("RoomRow", null, typeof(RectTransform), typeof(Image), typeof(Button));
            // One Text child per column, created in this order, so the column order is the child
            // order.
            foreach (var column in new[] { "Index", "Name", "Map", "Wave", "Players", "Region" })
                Build.Text(column, RoomRow.transform);
            // The lock image comes after the six column texts and starts disabled.
            Build.Object("Lock", RoomRow.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().enabled = false;
            PlayerRow = Build.Object("PlayerRow", null, typeof(RectTransform), typeof(ConnectedPlayerUI));
            PlayerRow.GetComponent<ConnectedPlayerUI>().Set("_characterIcon", Image("Icon", PlayerRow)).Set("_playerName", Build.Text("Name", PlayerRow.transform))
                .Set("_armorImageBar", Image("Armor", PlayerRow)).Set("_healthImageBar", Image("Health", PlayerRow));
            // These builders receive an Assets whose players, projectiles, controllers and weapon
            // data are already assigned.
            BotPrefabs = Npcs.Bots(this);
            CommanderPrefab = Npcs.Commander(this);
            Turrets = Npcs.Turrets(this);
            // Only the objects in this list are filled: players, bots, turrets, the commander, the
            // bullet, the shell, the grenade and its explosion, and the flag, points and room-row
            // elements.
            foreach (var prefab in Players.Concat(BotPrefabs.Select(b => b.gameObject)).Concat(Turrets.Select(t => t.gameObject)).Concat(new[] { CommanderPrefab.gameObject, Bullet.gameObject, Shell.gameObject, Grenade.gameObject, Grenade.explosionEffect, FlagElement, PointsElement, RoomRow }))
                Build.FillPlaceholders(prefab);
            Engine.MakingAssets = false;
            // TeamsData gets the five teams from Teams() and the prefab arrays held here. The
            // commander prefabs form a one-element array.
            Resources.Register(nameof(TeamsData), ScriptableObject.CreateInstance<TeamsData>().Set("_teamDatas", Teams())
                .Set("_turretPrefabs", Turrets).Set("_botPrefabs", BotPrefabs).Set("_commanderPrefabs", new[] { CommanderPrefab }));
            // Each mood gets two sprites with the suffixes 1 and 2, e.g. Good1 and Good2. Each
            // single thought is a bare sprite named after its role.
            Resources.Register(nameof(BotThoughtsData), ScriptableObject.CreateInstance<BotThoughtsData>()
                .Set("_goodMoodThoughts", Sprites("Good", 2)).Set("_middleMoodThoughts", Sprites("Middle", 2)).Set("_badMoodThoughts", Sprites("Bad", 2))
                .Set("_battleThought", new Sprite { name = "Battle" }).Set("_flagThought", new Sprite { name = "Flag" }).Set("_followThought", new Sprite { name = "Follow" })
                .Set("_afraidThought", new Sprite { name = "Afraid" }).Set("_errorThought", new Sprite { name = "Error" }));
            Resources.Register(nameof(NetworkPrefabsHolder), ScriptableObject.CreateInstance<NetworkPrefabsHolder>().Set("_networkPrefabs", Players));
        }

        public GameObject[] Players { get; }

        /// <summary>The layer of bullets, which aiming rays leave out.</summary>
        public const int BULLET_LAYER = 9;

        /// <summary>The layer of units (player, bots, commanders), which spawners scan.</summary>
        public const int UNIT_LAYER = 8;
        /// <summary>
        /// A mask with only bit 8 set, i.e. 256; the int converts to LayerMask implicitly.
        /// </summary>
        public static readonly LayerMask UNITS = 1 << UNIT_LAYER;

        /// <summary>Unity's layer for triggers that no ray should meet, as attack zones.</summary>
        public const int IGNORE_RAYCAST_LAYER = 2;

        /// <summary>What spawners scan: units, turrets and the default layer with the flags.</summary>
        public static readonly LayerMask SCANNED = UNITS | 1 << (int)PhotonLayers.Turret | 1;

        public Bullet Bullet { get; }

        /// <summary>A shell that explodes where it hits.</summary>
        public ExplodingShell Shell { get; }

        /// <summary>A mini-map marker.</summary>
        public MarkerDisplayer Marker { get; }

        public BotController[] BotPrefabs { get; }
        public CommanderController CommanderPrefab { get; }

        /// <summary>The turrets, the buildings that building places take, cheapest first.</summary>
        public BuildingState[] Turrets { get; }

        /// <summary>A grenade with a 3 s fuse, and its explosion.</summary>
        public GrenadeController Grenade { get; }

        /// <summary>The weapons' data: their kick, their aim and where the arms hold them.</summary>
        public WeaponSpreadData Spread { get; } = Data<WeaponSpreadData>(d => d.spreadData.deltaSpread = new[] { new Vector2(0.5f, 1f), new Vector2(1f, 1.5f), new Vector2(1.5f, 2f) });
        /// <summary>
        /// Only aimPosition is changed from the created defaults, while BodyPosition keeps all of
        /// its defaults.
        /// </summary>
        public WeaponAimPreset AimPreset { get; } = Data<WeaponAimPreset>(d => d.aimPreset.aimPosition = new Vector3(0f, -0.1f, 0.2f));
        public WeaponBodyPositionData BodyPosition { get; } = Data<WeaponBodyPositionData>(d => { });

        /// <summary>HUD elements of a flag and of a team's points.</summary>
        public GameObject FlagElement { get; }
        public GameObject PointsElement { get; }

        /// <summary>The player's animator controllers: the camera root's death and resurrection, the arms, the body.</summary>
        public AnimatorController RootController { get; } = Controller("Root", c => c
            .State("Idle", 1f, loop: true)
            .State("RootDead", 2f).Event(0f, "OnDeadStart").Event(2f, "OnDeadEnd")
            .State("RootResurrect", 1.5f).Event(0f, "OnResurrectStart").Event(1.5f, "OnResurrectEnd").Then("Idle"));
        public AnimatorController DefeatController { get; } = Controller("Defeat", c => c.State("AnimationDead", 1f).State("AnimationResurrect", 1f));
        public AnimatorController ArmsController { get; } = Controller("Arms", c => c
            .State("Idle", 1f, loop: true).When(CharacterAnimatorController.WEAPON_SHOOTING, false).When(CharacterAnimatorController.WEAPON_RELOAD, false)
            .State("Shoot", 0.12f, loop: true).When(CharacterAnimatorController.WEAPON_SHOOTING, true).When(CharacterAnimatorController.WEAPON_RELOAD, false).Event(0.02f, "ShootStart").Event(0.1f, "ShootEnd")
            .State("Reload", 1.5f).When(CharacterAnimatorController.WEAPON_RELOAD, true).Event(0.05f, "ReloadStart").Event(1.4f, "ReloadEnd").Then("Idle")
            .State("Hide", 0.4f).When(CharacterAnimatorController.WEAPON_HIDE, true).Event(0.3f, "HideWeapon").Then("Get")
            .State("Get", 0.3f).Event(0.2f, "GetWeapon").Then("Idle"));
        /// <summary>
        /// The four events are listed in rising order at 0.1, 0.5, 0.6 and 1.1, all below the 1.2
        /// given for the state.
        /// </summary>
        public AnimatorController ThrowController { get; } = Controller("Throw", c => c
            .State("Throw", 1.2f).Event(0.1f, "OnGrenadeActivate").Event(0.5f, "OnGrenadeTrowing").Event(0.6f, "GenerateGrenade").Event(1.1f, "EndThrowing"));
        public AnimatorController BotController { get; } = Controller("Bot", c => c
            .State("Idle", 1f, loop: true).When(NpcAnimatorController.WEAPON_SHOT, false)
            .State("Attack", 0.5f, loop: true).When(NpcAnimatorController.WEAPON_SHOT, true).Event(0.1f, "Shoot")
            .State("Death", 1f).When(NpcAnimatorController.DEAD, true));
        public AnimatorController CommanderController { get; } = Controller("Commander", c => c
            .State("Idle", 1f, loop: true).When(CommanderAnimatorController.WEAPON_SHOT, false)
            .State("Shoot", 0.6f, loop: true).When(CommanderAnimatorController.WEAPON_SHOT, true).Event(0.1f, "ShootStart").Event(0.5f, "ShootEnd"));
        public AnimatorController BodyController { get; } = Controller("Body", c => c
            .State("Idle", 1f, loop: true)
            .State("Death", 1f).When(CharacterAnimatorController.DEAD, true).Then("Dead")
            .State("Dead", 1f)
            .State("Resurrect", 1f).When(CharacterAnimatorController.RESURRECTED, true).Then("Idle"));

        /// <summary>A row of the other players in a room: icon, name, armour and health bars.</summary>
        public GameObject PlayerRow { get; }

        /// <summary>A row of the rooms list: six texts and the password lock.</summary>
        public GameObject RoomRow { get; }

        public AudioMixer Mixer { get; } = new AudioMixer { name = "Mixer" };

        /// <summary>Menu music: three tracks of 30, 40 and 50 seconds.</summary>
        public AudioClip[] Music { get; } = new[] { 30, 40, 50 }.Select((seconds, i) => AudioClip.Create($"Track{i + 1}", seconds * 44100, 2, 44100, false)).ToArray();

        /// <summary>
        /// One signed percent per level goes to enemy health, armor and damage alike: -25, 0 and
        /// +25.
        /// </summary>
        public DifficultyData[] Difficulties { get; } = new (string name, sbyte percent)[] { ("Easy", -25), ("Normal", 0), ("Hard", 25) }
            .Select(d => Difficulty(d.name, d.percent)).ToArray();

        /// <summary>Team 0 is nobody's, 1 the player's, 2 to 4 the commanders'.</summary>
        private static TeamData[] Teams() => new[] { Color.gray, Color.blue, Color.red, Color.green, Color.yellow }.Select((color, index) =>
        {
            // Held as object so that, if TeamData is a value type, each reflective Set writes into
            // this one boxed copy, which the cast at the end then unboxes. A typed local would
            // hand Set a separate box on each call.
            object team = new TeamData();
            team.Set("_teamIndex", index).Set("_teamColor", color).Set("_botThoughtsColor", color)
                .Set("_teamFlagMaterial", new Material(Shader.Find("Flag")) { color = color })
                .Set("_commanderMaterial", new Material(Shader.Find("Commander")) { color = color })
                .Set("_botMaterials", Enumerable.Range(0, 7).Select(i => new Material(Shader.Find("Bot")) { color = color }).ToArray())
                .Set("_turretMaterials", new[] { new Material(Shader.Find("Turret")) { color = color } });
            return (TeamData)team;
        }).ToArray();

        /// <summary>
        /// Creates the asset and lets the caller adjust it before it is stored in the property.
        /// </summary>
        private static T Data<T>(System.Action<T> fill) where T : ScriptableObject
        {
            var data = ScriptableObject.CreateInstance<T>();
            fill(data);
            return data;
        }

        private static AnimatorController Controller(string name, System.Action<AnimatorController> states)
        {
            var controller = new AnimatorController(name);
            states(controller);
            return controller;
        }

        /// <summary>
        /// Numbering starts at 1, so Sprites("Bad", 2) yields Bad1 and Bad2.
        /// </summary>
        private static Sprite[] Sprites(string name, int count) => Enumerable.Range(1, count).Select(i => new Sprite { name = name + i }).ToArray();

        /// <summary>
        /// A child of parent with a RectTransform and an Image, used for the named parts of the HUD
        /// and row prefabs.
        /// </summary>
        private static Image Image(string name, GameObject parent) => Build.Object(name, parent.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();

        private static DifficultyData Difficulty(string name, sbyte percent)
        {
            var data = ScriptableObject.CreateInstance<DifficultyData>();
            data.name = data.difficultyName = name;
            // The chained assignment gives all three fields the same value, e.g. -25 for Easy.
            data.percentageOfEnemiesHealth = data.percentageOfEnemiesArmor = data.percentageOfEnemiesDamage = percent;
            return data;
        }
    }
}
