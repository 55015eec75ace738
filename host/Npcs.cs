/*
 * Builds the NPC prefabs in code: seven bots from the BotStats table, an enemy commander and four
 * turrets. Bots and the commander share Unit, which adds the networked agent, trigger body, hit
 * boxes, animator and tracker. Each of them also gets a BaseNPCData from Data holding its stats
 * and sounds. Turrets are buildings rather than units and live on their own layer with a gun, an
 * eye and an attack zone. HitBox is public because Level uses it for the player.
 */
using System.Linq;
using Photon.Pun;
using RootMotion.FinalIK;
using Solrovik;
using UnityEngine;
using UnityEngine.AI;

namespace Host
{
    /// <summary>
    /// The bots, one per BotTypes value in price order, and the AI commander, as prefabs.
    /// </summary>
    public static class Npcs
    {
        /// <summary>Bots by BotTypes order: health, speed, damage, price.</summary>
        private static readonly (BotTypes type, int health, int speed, int damage, int price)[] BotStats =
        {
            (BotTypes.BotT1, 100, 4, 5, 100), (BotTypes.BotT2, 120, 4, 6, 150), (BotTypes.DroidT2, 150, 4, 8, 200),
            (BotTypes.Juggernaut, 400, 2, 15, 400), (BotTypes.DroidR500, 200, 5, 10, 500), (BotTypes.DroidR800, 250, 5, 12, 800),
            (BotTypes.DroidR2000, 500, 3, 25, 2000)
        };

        /// <summary>
        /// Each row becomes a bot whose data is named after its type, and the array keeps the
        /// table's order. For example, BotT1 comes first with 100 health and price 100, and
        /// DroidR2000 comes last with 500 health and price 2000.
        /// </summary>
        public static BotController[] Bots(Assets assets) => BotStats.Select(s => Bot(assets, s.type, Data(s.type.ToString(), s.health, s.speed, s.damage, s.price, s.type))).ToArray();

        private static BotController Bot(Assets assets, BotTypes type, BaseNPCData data)
        {
            // Bot objects are named after their type, so the BotT2 row yields an object named
            // BotT2.
            var bot = Unit(type.ToString(), assets.BotController, assets.Marker);
            var controller = bot.AddComponent<BotController>();
            // The aiming spawn point is a one-element array holding a Gun point at (0.3, 1.2,
            // 0.8). After damage, a bot keeps its target for 2.
            controller.Set("_targetType", TargetType.Bot).Set("_npcData", data).Set("_bulletPrefab", assets.Bullet)
                .Set("_bulletAimingSpawnPoint", new[] { Point("Gun", bot.transform, new Vector3(0.3f, 1.2f, 0.8f)) })
                .Set("_skinnedMeshRenderer", Host.Build.Object("Mesh", bot.transform, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>())
                .Set("_timeNotToChangeTargetAfterDamage", 2f);
            // Each bot has its own thoughts canvas, holding a Cloud image and a Thought image.
            var thoughts = Host.Build.Object("Thoughts", bot.transform, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
            controller.Set("_thoughtsCanvas", thoughts.transform)
                .Set("_thoughtCloud", Host.Build.Object("Cloud", thoughts.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>())
                .Set("_thought", Host.Build.Object("Thought", thoughts.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
            return controller;
        }

        /// <summary>The commander of an enemy team.</summary>
        public static CommanderController Commander(Assets assets)
        {
            // The commander adds a trail, NPC spawning and two IK components to Unit's common set.
            var commander = Unit("Commander", assets.CommanderController, assets.Marker, typeof(TrailRenderer), typeof(NpcSpawnerController), typeof(AimIK), typeof(LookAtIK));
            commander.GetComponent<AnimationEventBehaviour>().Set("_isCallingEvents", true);
            commander.GetComponent<NpcSpawnerController>().Set("_layerMask", Assets.SCANNED).Set("_distanceToSpawnNear", 5f);
            Host.Build.Object("Mesh", commander.transform, typeof(SkinnedMeshRenderer));
            var controller = commander.AddComponent<CommanderController>();
            // The commander's data has 300 health, speed 4, damage 10, price 0 and type None. It
            // starts with 300 money and keeps between 1 and 3 bots. It dashes with force 15 for
            // 0.2, with a cooldown of 3.
            controller.Set("_targetType", TargetType.Commander).Set("_npcData", Data("Commander", 300, 4, 10, 0, BotTypes.None))
                .Set("_bulletPrefab", assets.Bullet).Set("_bulletSpawnPoint", Point("Gun", commander.transform, new Vector3(0.3f, 1.4f, 0.9f)))
                .Set("_eyesTransform", Point("Eyes", commander.transform, new Vector3(0f, 1.7f, 0f))).Set("_obstaclesLayers", (LayerMask)1)
                .Set("_startMoney", 300).Set("_minBotsAmount", 1).Set("_maxBotsAmount", 3).Set("_bulletDamage", 10).Set("_bulletForce", 2000)
                .Set("_lookAtTargetDamping", 5f).Set("_timeBeforeHealthRegain", 5).Set("_healthRegaintPerSecond", 5)
                .Set("_dashForce", 15f).Set("_dashTime", 0.2f).Set("_dashCooldown", 3f).Set("_maxToNextDash", 10f)
                .Set("_timeNotToChangeTargetAfterDamage", 2f);
            return controller;
        }

        /// <summary>
        /// A turret as a building: its state and cost, the sweeping gun with its eye, the attack
        /// zone and a body hit box, on the turret layer.
        /// </summary>
        public static BuildingState[] Turrets(Assets assets) => new[] { (250, 8), (400, 12), (600, 18), (900, 25) }
            .Select((t, i) => Turret(assets, $"Turret{i + 1}", t.Item1, t.Item2)).ToArray();

        /// <summary>
        /// Turrets pairs cost and damage by index, from Turret1 at 250 and 8 to Turret4 at 900 and
        /// 25. Every turret has 300 health.
        /// </summary>
        private static BuildingState Turret(Assets assets, string name, int cost, int damage)
        {
            var turret = Host.Build.Object(name, null, typeof(BuildingState), typeof(TurretController));
            turret.layer = (int)PhotonLayers.Turret;
            turret.GetComponent<BuildingState>().Set("_maxHealth", 300).Set("_startHealth", 300).Set("_cost", cost);
            var gun = Host.Build.Object("Gun", turret.transform);
            gun.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            var eye = Point("Eye", gun.transform, new Vector3(0f, 0.2f, 0.8f));
            var zone = Host.Build.Object("AttackZone", turret.transform, typeof(SphereCollider), typeof(AttackZoneController));
            // Unity's Ignore Raycast layer keeps the zone's trigger out of default raycasts. Its
            // 25 m radius equals the range passed to the Eye below.
            zone.layer = Assets.IGNORE_RAYCAST_LAYER;
            zone.GetComponent<SphereCollider>().isTrigger = true;
            zone.GetComponent<SphereCollider>().radius = 25f;
            zone.GetComponent<AttackZoneController>().Set("_obstaclesMask", (LayerMask)1);
            HitBox("Body", turret.transform, HitBoxController.DamagePart.Body, new Vector3(0f, 0.8f, 0f), 0.5f, 1.6f, 1f);
            object turretGun = new TurretGun();
            turretGun.Set("_rotatingPart", gun.transform).Set("_bulletPrefab", assets.Bullet).Set("_collisionLayers", (LayerMask)~(1 << Assets.BULLET_LAYER))
                .Set("_reloadingTime", 1f).Set("_spread", 1f).Set("_damage", damage);
            // The Eye sits 0.2 m up and 0.8 m forward on the gun and takes 25 and 90. The gun may
            // sweep 60 horizontally and 10 vertically, and the shot light lasts 0.1.
            turret.GetComponent<TurretController>().Set("_gun", (TurretGun)turretGun).Set("_eye", new Eye(eye, 25f, 90f))
                .Set("_attackZone", zone.GetComponent<AttackZoneController>()).Set("_shotLight", Host.Build.Object("Light", gun.transform, typeof(Light)).GetComponent<Light>())
                .Set("_lightLifetime", 0.1f).Set("_targetFollowSpeed", 5f).Set("_bulletFlyForce", 2000f)
                .Set("horizontalDeltaAngle", 60f).Set("verticalDeltaAngle", 10f);
            return turret.GetComponent<BuildingState>();
        }

        /// <summary>
        /// What bots and commanders share: an agent, a trigger body that flags count, body and head
        /// hit boxes, an animator with its clip events, and their audio.
        /// </summary>
        private static GameObject Unit(string name, AnimatorController animator, MarkerDisplayer marker, params System.Type[] more)
        {
            // Any types passed in more are appended to the common component list before the object
            // is built.
            var unit = Host.Build.Object(name, null, new[] { typeof(PhotonView), typeof(NavMeshAgent), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Animator), typeof(AnimationEventBehaviour), typeof(ObjectTracker) }.Concat(more).ToArray());
            unit.layer = Assets.UNIT_LAYER;
            unit.tag = TagManager.Enemy;
            unit.GetComponent<ObjectTracker>().Set("_objectType", TrackableObjects.NPC).Set("_markerPrefab", marker);
            unit.GetComponent<NavMeshAgent>().stoppingDistance = 2f;
            unit.GetComponent<Rigidbody>().isKinematic = true;
            var body = unit.GetComponent<CapsuleCollider>();
            body.isTrigger = true;
            // The trigger capsule's center is moved up to (0, 1, 0).
            body.center = Vector3.up;
            unit.GetComponent<Animator>().runtimeAnimatorController = animator;
            // The body box is 0.8 m up and 1.5 m tall. The head box is 1.75 m up with a multiplier
            // of 2.
            HitBox("Body", unit.transform, HitBoxController.DamagePart.Body, new Vector3(0f, 0.8f, 0f), 0.4f, 1.5f, 1f);
            HitBox("Head", unit.transform, HitBoxController.DamagePart.Head, new Vector3(0f, 1.75f, 0f), 0.2f, 0.4f, 2f);
            return unit;
        }

        /// <summary>
        /// Adds a capsule hit box on the unit layer at a position local to unit, with the given
        /// radius, height, damage part and multiplier. Every caller uses 1 for bodies and 2 for
        /// heads.
        /// </summary>
        public static void HitBox(string name, Transform unit, HitBoxController.DamagePart part, Vector3 position, float radius, float height, float multiplier)
        {
            var hitBox = Host.Build.Object(name, unit, typeof(CapsuleCollider), typeof(HitBoxController));
            hitBox.layer = Assets.UNIT_LAYER;
            hitBox.transform.localPosition = position;
            var collider = hitBox.GetComponent<CapsuleCollider>();
            collider.radius = radius;
            collider.height = height;
            hitBox.GetComponent<HitBoxController>().Set("_damagePart", part).Set("_damageMultiplier", multiplier);
        }

        private static Transform Point(string name, Transform parent, Vector3 position)
        {
            var point = Host.Build.Object(name, parent).transform;
            point.localPosition = position;
            return point;
        }

        /// <summary>
        /// Every NPC's stats live in a fresh ScriptableObject. Attack speed 1, range 40, stupidity
        /// 1, courage 3 and weight 1 are the same for all.
        /// </summary>
        private static BaseNPCData Data(string name, int health, int speed, int damage, int price, BotTypes type)
        {
            var data = ScriptableObject.CreateInstance<BaseNPCData>();
            data.name = name;
            // At 44100 Hz, 22050 samples make a half-second clip, and this one clip fills all nine
            // sound fields.
            var sound = AudioClip.Create(name + "Sound", 22050, 1, 44100, false);
            foreach (var clip in new[] { "_idle", "_walk", "_shot", "_getHit", "_death", "_stupidityAttack", "_crazyRun", "_attackScream", "_captureFlagScream" })
                data.Set(clip, sound);
            return data.Set("_health", health).Set("_speed", speed).Set("_damage", damage).Set("_attackSpeed", 1).Set("_attackRange", 40)
                .Set("_price", price).Set("_stupidity", 1).Set("_courage", 3).Set("_weight", 1).Set("_botType", type);
        }
    }
}
