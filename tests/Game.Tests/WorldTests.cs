/*
 * Plays the map-level rules of a match: flag capture and its limits, team points and money rising
 * over time, the round ending by timer or when enemy commanders fall, buildings that break and
 * free their place, buying buildings, turret targeting, mines, barrels, blades and shells, the
 * door prompt, the minimap and ambient effects. Enemies are made by instantiating the first
 * commander prefab under a flag, disabling its navigation agent and placing it by hand. Many tests
 * first destroy every NPC so only the units they create affect the outcome.
 */
using System.Linq;
using Solrovik;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class WorldTests : GameTest
    {
        public WorldTests()
        {
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 10");
        }

        /// <summary>
        /// Here Player is the local PlayerState, which holds money and health, not the controller
        /// used by the other test classes.
        /// </summary>
        private static PlayerState Player => NetworkGameController.LocalPlayerState;

        private static Flag FlagAt(string name) => GameObject.Find(name).GetComponent<Flag>();

        private static void ClearEnemies()
        {
            foreach (var enemy in Object.FindObjectsOfType<NpcController>())
                Object.Destroy(enemy.gameObject);
        }

        [Fact]
        public void ThePlayerCapturesAnEnemyFlagButNotAMainBase()
        {
            ClearEnemies();
            var flag = FlagAt("Flag2");
            MovePlayer(flag.transform.position + new Vector3(0f, 1f, 0f));
            Game.Execute("seconds 10");
            // One unit of each of three teams is no lead: the half-lowered flag stays where it is.
            var rivals = new[] { EnemyAt(flag.transform.position + Vector3.forward * 2f), EnemyAt(flag.transform.position + Vector3.back * 2f, "Flag3") };
            foreach (var rival in rivals)
                rival.enabled = false;
            Game.Execute("frames 2");
            var progress = flag.FlagProgress;
            Game.Execute("seconds 2");
            // Progress read after two frames must not change during two more seconds of this
            // stalemate.
            Assert.Equal(progress, flag.FlagProgress);
            foreach (var rival in rivals)
                Object.Destroy(rival.gameObject);
            // Once the rivals are gone the player alone lowers the flag. After 30 seconds team 1
            // is its temporary owner, after 30 more its owner, shown in blue on the second flag
            // marker.
            Game.Execute("seconds 30");
            Assert.Equal(1, flag.TemporaryOwnerId);
            Game.Execute("seconds 30");
            Assert.Equal(1, flag.TeamId);
            Assert.Equal(Color.blue, Host.Game.Find("Canvas/HUD/_flagsElement").GetComponentsInChildren<PointPossessionUI>()[1].Background.color);

            // Flag1 is a main base, so a commander standing next to it for 20 seconds leaves it
            // with team 1.
            var commander = Object.Instantiate(TeamsData.CurrentTeamsData.CommanderPrefabs[0].gameObject, FlagAt("Flag3").SpawnObject.position, Quaternion.identity, FlagAt("Flag3").transform);
            commander.GetComponent<CommanderController>().Agent.enabled = false;
            commander.transform.position = FlagAt("Flag1").transform.position + Vector3.right;
            Game.Execute("seconds 20");
            Assert.Equal(1, FlagAt("Flag1").TeamId);
        }

        [Fact]
        public void TeamsScoreEverySecondAndTheRoundEndsWithAWinner()
        {
            var counter = Object.FindObjectOfType<GamePointsCounter>();
            // Team 1 gains one point per second, so two seconds add exactly 2. The player's money
            // must rise by at least 10 in the same time, and the left HUD element must show the
            // new total.
            var points = counter.GetPointsAmountForTeam(1);
            var money = Player.PlayerMoney;
            Game.Execute("seconds 2");
            Assert.Equal(points + 2, counter.GetPointsAmountForTeam(1));
            Assert.True(Player.PlayerMoney >= money + 10);
            Assert.Equal(counter.GetPointsAmountForTeam(1).ToString(), TextAt("Canvas/HUD/_pointsElementLeft/PointsElement(Clone)/Text"));

            var winner = -1;
            // RoundEnded passes the winning team's id, and -1 means the event never fired.
            counter.RoundEnded += team => winner = team;
            // With 0.5 seconds left, one simulated second is enough to end the round.
            SetRoundTimeLeft(0.5f);
            Game.Execute("seconds 1");
            Assert.True(counter.IsRoundEnded);
            Assert.NotEqual(-1, winner);
            Assert.True(Host.Game.Find("Canvas/_winScreen").activeInHierarchy || Host.Game.Find("Canvas/_loseScreen").activeInHierarchy);
            // Space on the end screen moves on, after which the counter must not report an ended
            // round.
            Game.Execute("key Space down");
            Game.Execute("frames 3");
            Assert.False(counter.IsRoundEnded && counter != null);
        }

        [Fact]
        public void EveryEnemyCommanderOutEndsTheRoundWithTheWinScreen()
        {
            var counter = Object.FindObjectOfType<GamePointsCounter>();
            var winner = -1;
            counter.RoundEnded += team => winner = team;
            foreach (var commander in Object.FindObjectsOfType<CommanderController>())
            {
                // Each commander's flag is handed to team 1 before the commander takes lethal
                // damage. With both done for every commander, the round must end in team 1's
                // favour within 12 seconds.
                var flag = FlagAt(commander.TeamId == 2 ? "Flag2" : "Flag3");
                GiveFlag(flag, 1);
                commander.TakeDamage(new Damage(100000));
            }
            Game.Execute("seconds 12");
            Assert.True(counter.IsRoundEnded);
            Assert.Equal(1, winner);
            Assert.True(Host.Game.Find("Canvas/_winScreen").activeInHierarchy);
        }

        [Fact]
        public void ABuildingTakesDamageBreaksAndFreesItsPlace()
        {
            var place = FlagAt("Flag1").GetComponentsInChildren<BuildingPlace>()[0];
            var building = place.BuildingState;
            Assert.NotNull(building);
            // halves counts OnHalfHealthEvent calls. 200 and then 10 damage take the building down
            // to 90 and cross half health once, so the event fires exactly one time.
            var halves = 0;
            building.OnHalfHealthEvent.AddListener(() => halves++);
            building.TakeDamage(new Damage(200));
            building.TakeDamage(new Damage(10));
            Assert.Equal(90, building.CurrentHealth);
            Assert.Equal(1, halves);
            // The last 100 damage exceeds the remaining 90, and two seconds later the object is
            // gone and the place holds no building.
            building.TakeDamage(new Damage(100));
            Game.Execute("seconds 2");
            // Unity's overloaded == is needed because the C# reference still exists after the
            // object is destroyed.
            Assert.True(building == null);
            Assert.Null(place.Building);
        }

        [Fact]
        public void ABuildingIsBoughtOnAFreeOwnPlace()
        {
            ClearEnemies();
            var place = FlagAt("Flag1").GetComponentsInChildren<BuildingPlace>()[0];
            // Destroying the current building frees the place, and M near a free place of the
            // player's own flag opens the building shop.
            place.BuildingState.TakeDamage(new Damage(1000));
            Game.Execute("seconds 2");
            MovePlayer(place.transform.position + Vector3.up);
            Game.Execute("frames 5");
            var money = Player.PlayerMoney;
            Game.Execute("key M down");
            Game.Execute("key M up");
            Game.Execute("frames 3");
            Game.Execute("click Canvas/BuildingShop/Interface/Turret2");
            Assert.NotNull(place.Building);
            // Turret2 costs at most 400. The range allows for up to 5 of income arriving between
            // the two money reads.
            Assert.InRange(money - Player.PlayerMoney, 395, 400);

            Game.Execute("frames 30");
            // Flag2 is not team 1's flag, so M must not open the shop there, and money changes
            // only by income.
            MovePlayer(FlagAt("Flag2").GetComponentsInChildren<BuildingPlace>()[1].transform.position + Vector3.up);
            Game.Execute("frames 5");
            money = Player.PlayerMoney;
            Game.Execute("key M down");
            Game.Execute("key M up");
            Game.Execute("frames 3");
            Assert.False(Host.Game.Find("Canvas/BuildingShop/Interface").activeSelf);
            Assert.InRange(Player.PlayerMoney - money, 0, 10);
        }

        [Fact]
        public void ATurretShootsTheNearestEnemyInSight()
        {
            ClearEnemies();
            var turret = FlagAt("Flag1").GetComponentsInChildren<TurretController>()[0];
            var commander = Object.Instantiate(TeamsData.CurrentTeamsData.CommanderPrefabs[0].gameObject, FlagAt("Flag2").SpawnObject.position, Quaternion.identity, FlagAt("Flag2").transform).GetComponent<CommanderController>();
            Game.Execute("frames 2");
            commander.Agent.enabled = false;
            // A commander 12 units from Flag1's first turret and one unit up must lose health
            // within 3 seconds.
            commander.transform.position = turret.transform.position + new Vector3(12f, 1f, 0f);
            var health = commander.CurrentHealth;
            Game.Execute("seconds 3");
            Assert.True(commander.CurrentHealth < health);

            // A turret whose flag the commander's team takes drops him as its target.
            var zone = FlagAt("Flag3").GetComponentsInChildren<AttackZoneController>()[0];
            commander.transform.position = zone.transform.position + new Vector3(12f, 1f, 0f);
            Game.Execute("seconds 3");
            // The attack zone under Flag3 picks up the commander. Giving Flag3 to his team clears
            // the target at once, with no frames in between.
            Assert.NotNull(zone.CurrentTarget);
            GiveFlag(FlagAt("Flag3"), commander.TeamId);
            Assert.Null(zone.CurrentTarget);
        }
    
        /// <summary>
        /// The commander's position and parent come from the home flag before it is frozen and
        /// moved, so home decides which flag the spawned enemy belongs to.
        /// </summary>
        private static CommanderController EnemyAt(Vector3 position, string home = "Flag2")
        {
            var commander = Object.Instantiate(TeamsData.CurrentTeamsData.CommanderPrefabs[0].gameObject, FlagAt(home).SpawnObject.position, Quaternion.identity, FlagAt(home).transform).GetComponent<CommanderController>();
            commander.Agent.enabled = false;
            commander.transform.position = position;
            return commander;
        }

        [Fact]
        public void TrapsAndExplosivesHurtWhatIsNear()
        {
            ClearEnemies();
            Game.Execute("frames 2");
            var mine = GameObject.Find("Mine");
            // The walker starts 3 units off and is moved onto the mine after two frames, so
            // contact triggers it. The mine is destroyed and the walker must end below 300 health.
            var walker = EnemyAt(mine.transform.position + new Vector3(0f, 0f, 3f));
            Game.Execute("frames 2");
            walker.transform.position = mine.transform.position;
            Game.Execute("seconds 1");
            Assert.True(mine == null);
            Assert.True(walker.CurrentHealth < 300);

            var barrel = GameObject.Find("Barrel");
            var near = EnemyAt(barrel.transform.position + Vector3.right * 2f);
            // 100 damage destroys the barrel, whose explosion must hurt the enemy 2 units away.
            barrel.GetComponent<BuildingState>().TakeDamage(new Damage(100));
            Game.Execute("seconds 1");
            Assert.True(barrel == null);
            Assert.True(near.CurrentHealth < 300);

            var grinder = GameObject.Find("MeatGrinder/Blades");
            // The victim starts 5 units from the blades and is then moved onto them, where three
            // frames are enough to hurt it.
            var victim = EnemyAt(grinder.transform.position + new Vector3(0f, 0f, 5f));
            Game.Execute("frames 2");
            victim.transform.position = grinder.transform.position;
            Game.Execute("frames 3");
            Assert.True(victim.CurrentHealth < 300);

            var target = EnemyAt(new Vector3(-30f, 1f, 0f));
            // The shell starts 5 units along z from the target and is pushed toward a point above
            // it, with the player as owner. A second later the shell must be gone and the target
            // hurt.
            var shell = Object.Instantiate(Game.Assets.Shell, new Vector3(-30f, 1.9f, 5f), Quaternion.identity);
            shell.Owner = Player;
            shell.PushBulletDirectly(2000f, new Vector3(-30f, 1.9f, 0f), false);
            Game.Execute("seconds 1");
            Assert.True(shell == null);
            Assert.True(target.CurrentHealth < 300);
        }

        [Fact]
        public void LookingAtTheDoorPromptsAndInteractOpensIt()
        {
            ClearEnemies();
            var door = GameObject.Find("Door");
            // This offset puts the player where the door is in view, so the prompt shows within 3
            // frames and E opens it.
            MovePlayer(door.transform.position + new Vector3(1f, 1f, -1.5f));
            Game.Execute("frames 3");
            Assert.True(Host.Game.Find("Canvas/HUD/_interactivePrompt").activeSelf);
            Game.Execute("key E down");
            Game.Execute("key E up");
            Game.Execute("seconds 2");
            Assert.True(door.GetComponent<DoorController>().IsOpen);
            // The leaf's yaw must be 90 degrees from 0 in either direction, to within one decimal
            // place.
            Assert.Equal(90f, Mathf.Abs(Mathf.DeltaAngle(0f, door.transform.Find("Leaf").localEulerAngles.y)), 1);
        }

        [Fact]
        public void TheMiniMapTurnsWithThePlayerAndMarksUnitsInTeamColours()
        {
            var map = Host.Game.Find("Canvas/HUD/MiniMap/Surface").transform;
            Game.Execute("frames 2");
            // The map starts upright. 20 frames of Mouse X at 4.5 turn the player until the map's
            // up axis points along -x.
            Assert.Equal(Vector3.up, map.up);
            Game.Execute("axis Mouse X 4.5");
            Game.Execute("frames 20");
            Game.Execute("axis Mouse X 0");
            Game.Execute("frames 2");
            Assert.Equal(-1f, map.up.x, 2);
            var markers = map.GetComponentsInChildren<MarkerDisplayer>();
            // At least one commander marker is red, and exactly three markers follow flags.
            Assert.Contains(markers, m => m.Entity.GetComponent<CommanderController>() != null && m.GetComponent<UnityEngine.UI.Image>().color == Color.red);
            Assert.Equal(3, markers.Count(m => m.Entity.GetComponent<Flag>() != null));
        }

        [Fact]
        public void AmbientEffectsRunWithoutError()
        {
            ClearEnemies();
            // Ten seconds of play with no enemies must raise no exception. By then no Smoke object
            // exists and the vane keeps an identity rotation.
            Game.Execute("seconds 10");
            Assert.Empty(Engine.Exceptions);
            Assert.True(GameObject.Find("Smoke") == null);
            Assert.Equal(Quaternion.identity, GameObject.Find("Mast/Vane").transform.rotation);
        }
}
}
