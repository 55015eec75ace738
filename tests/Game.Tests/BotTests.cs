/*
 * Exercises the bots bought through the player's NPC spawner and the enemy commanders in a started
 * level. The game is driven only by command strings passed to Game.Execute, and private state is
 * read or written by reflection. xUnit builds a new instance for each test, so every test runs the
 * constructor against GameTest's newly started game: it reaches the main menu, clicks Play and
 * executes 60 frames. Bots are bought by holding a number key near Flag1 through HoldBotKey, and
 * most tests then act on the first entry of Spawner.Bots. Commander tests pick a commander by
 * TeamId 2 or 3 and use GiveFlag, MovePlayer and SetRoundTimeLeft from GameTest to set up flag
 * ownership, distance and the round's end.
 */
using System.Linq;
using Host;
using Solrovik;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class BotTests : GameTest
    {
        /// <summary>
        /// Every test reads the local player and its spawner right after this, so they all depend
        /// on the level standing once these 60 frames have run.
        /// </summary>
        public BotTests()
        {
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 60");
        }

        /// <summary>
        /// Read again on each use rather than cached, so it gives whatever NetworkGameController
        /// reports at that moment, including after a respawn.
        /// </summary>
        private static PlayerState Player => NetworkGameController.LocalPlayerState;

        /// <summary>
        /// The spawner sits on the player's own object. Its Bots list is where bought bots appear
        /// and where dead ones must leave.
        /// </summary>
        private static NpcSpawnerController Spawner => Player.GetComponent<NpcSpawnerController>();

        /// <summary>
        /// Searched anew on every use, so a commander destroyed in an earlier frame drops out of
        /// the array and a count taken later can differ.
        /// </summary>
        private static CommanderController[] Commanders => Object.FindObjectsOfType<CommanderController>();

        /// <summary>
        /// Holds the key for 0.3 + 0.4 s in all, the same hold that
        /// HoldingABotKeyNearTheFlagBuysThatBot shows is enough to buy a bot; a shorter hold is not
        /// covered by any test here.
        /// </summary>
        private void HoldBotKey(string key)
        {
            Game.Execute($"key {key} down");
            Game.Execute("seconds 0.7");
            Game.Execute($"key {key} up");
        }

        [Fact]
        public void HoldingABotKeyNearTheFlagBuysThatBot()
        {
            // Money is taken before the hold so the bot's price can be checked against what is
            // left after it.
            var money = Player.PlayerMoney;
            Game.Execute("key Alpha1 down");
            Game.Execute("seconds 0.3");
            // Midway through the hold, the HUD fill for slot 1 must already be above 0.4, so
            // holding shows progress before any bot appears.
            Assert.True(Host.Game.Find("Canvas/HUD/BotFill1").GetComponent<UnityEngine.UI.Image>().fillAmount > 0.4f);
            Game.Execute("seconds 0.4");
            Game.Execute("key Alpha1 up");

            Assert.Single(Spawner.Bots);
            Assert.Equal(BotTypes.BotT1, Spawner.Bots[0].Data.BotType);
            // money - 100 - now must lie in -10..0: the bot costs 100, less up to 10 of income
            // earned during the hold. For example, 1000 before and 905 after gives -5.
            Assert.InRange(money - 100 - Player.PlayerMoney, -10, 0);
            // The bought bot must stand within 8 units of Flag1.
            Assert.True(Vector3.Distance(GameObject.Find("Flag1").transform.position, Spawner.Bots[0].transform.position) < 8f);

            // After 1.5 s, B is pressed and 15 frames run before the BotT2 Buy button under
            // Canvas/BotShop is clicked, which must add a second bot of type BotT2 at index 1.
            Game.Execute("seconds 1.5");
            Game.Execute("key B down");
            Game.Execute("key B up");
            Game.Execute("frames 15");
            Game.Execute("click Canvas/BotShop/Interface/BotT2/Buy");
            Assert.Equal(2, Spawner.Bots.Count);
            Assert.Equal(BotTypes.BotT2, Spawner.Bots[1].Data.BotType);
        }

        [Fact]
        public void NoBotWithoutMoneyOrAwayFromTheFlag()
        {
            // Adding the negative of the current money plus 50 sets the money to exactly 50; for
            // example, 1000 becomes 1000 - 1000 + 50.
            Player.ChangeMoneyAmount(-Player.PlayerMoney + 50);
            HoldBotKey("Alpha1");
            Assert.Empty(Spawner.Bots);
            // A failed purchase must not charge anything; the upper bound of 60 only allows for
            // income earned during the 0.7 s hold.
            Assert.InRange(Player.PlayerMoney, 50, 60);

            Player.ChangeMoneyAmount(1000);
            // With 1000 more money, the player is put at (0, 1, -45), which this test treats as
            // away from the flag, so holding the key there must still buy nothing.
            MovePlayer(new Vector3(0f, 1f, -45f));
            Game.Execute("seconds 1.5");
            var money = Player.PlayerMoney;
            HoldBotKey("Alpha1");
            Assert.Empty(Spawner.Bots);
            // Money may only have risen, by income of at most 10, so nothing was spent.
            Assert.InRange(Player.PlayerMoney - money, 0, 10);
        }

        [Fact]
        public void CommandsReachThePlayersBots()
        {
            // Two bots are bought with keys 1 and 2, but only the first one is followed
            // afterwards.
            HoldBotKey("Alpha1");
            HoldBotKey("Alpha2");
            var bot = Spawner.Bots[0];
            MovePlayer(new Vector3(0f, 1f, -20f));
            // Z, C and X must each set the bot's private command, read through Command, to
            // FollowOwner, CaptureFlag and AttackTarget in turn, with no frames between key and
            // check.
            Game.Execute("key Z down");
            Game.Execute("key Z up");
            Assert.Equal(BotCommandType.FollowOwner, Command(bot));
            Game.Execute("key C down");
            Game.Execute("key C up");
            Assert.Equal(BotCommandType.CaptureFlag, Command(bot));
            Game.Execute("seconds 3");
            // Three seconds after CaptureFlag, the bot must either be moving or already be within
            // 1 unit of its agent's destination.
            Assert.True(bot.Agent.velocity.magnitude > 0f || Vector3.Distance(bot.transform.position, bot.Agent.destination) < 1f);
            Game.Execute("key X down");
            Game.Execute("key X up");
            Assert.Equal(BotCommandType.AttackTarget, Command(bot));
        }

        [Fact]
        public void ABotFollowingItsOwnerStopsNearHimWithoutPushingHim()
        {
            HoldBotKey("Alpha1");
            var bot = Spawner.Bots[0];
            Game.Execute("axis Horizontal -1");
            Game.Execute("seconds 2");
            Game.Execute("axis Horizontal 0");
            // The player walks left for 2 s and stops, and stop records where he came to rest.
            var stop = Player.transform.position;
            var idleNearOwner = false;
            // Z is pressed and released, then 400 single frames run. After every line, the test
            // checks whether the bot is Idle within 4 units of stop, and one such moment is
            // enough.
            foreach (var line in new[] { "key Z down", "key Z up" }.Concat(Enumerable.Repeat("frames 1", 400)))
            {
                Game.Execute(line);
                idleNearOwner |= Command(bot) == BotCommandType.Idle && Vector3.Distance(bot.transform.position, stop) < 4f;
            }

            Assert.True(idleNearOwner);
            // The player must have moved less than 0.1 from stop, so the bot reached him without
            // pushing him.
            Assert.True(Vector3.Distance(stop, Player.transform.position) < 0.1f);
        }

        /// <summary>
        /// Reads the private _currentCommand field by reflection. Renaming or retyping that field
        /// in BotController makes this throw and fails every test that calls it.
        /// </summary>
        private static BotCommandType Command(BotController bot)
            => (BotCommandType)typeof(BotController).GetField("_currentCommand", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(bot);

        [Fact]
        public void ABotDiesThroughItsHitBoxesAndIsCountedOut()
        {
            HoldBotKey("Alpha1");
            var bot = Spawner.Bots[0];
            // Single throws unless the bot has exactly one head hitbox.
            var head = bot.GetComponentsInChildren<HitBoxController>().Single(h => h.HitDamagePart == HitBoxController.DamagePart.Head);
            head.TakeDamage(new Damage(10));
            // A 10-point head hit must leave CurrentHealth at 80. This ties the head's damage
            // scaling and the bot's starting health together, so changing either one breaks this
            // check.
            Assert.Equal(80, bot.CurrentHealth);
            head.TakeDamage(new Damage(100));
            Game.Execute("frames 2");
            // Two frames after the killing hit, the bot must be gone from Spawner.Bots and the HUD
            // count must read 0 / 8, even though its object may still exist.
            Assert.Empty(Spawner.Bots);
            Assert.Equal("0 / 8", TextAt("Canvas/HUD/_botsAmountText"));
            Game.Execute("frames 20");
            // Unity's overloaded == makes a destroyed object compare equal to null, so this passes
            // once the bot is destroyed, here within 20 more frames.
            Assert.True(bot == null);
        }

        [Fact]
        public void ADeadEnemyLeavesTheSpawnersEnemies()
        {
            HoldBotKey("Alpha1");
            var bot = Spawner.Bots[0];
            var body = bot.GetComponentsInChildren<HitBoxController>().Single(h => h.HitDamagePart == HitBoxController.DamagePart.Body);
            // Every spawner other than the player's counts as an enemy of the bot.
            var enemyOfBot = Object.FindObjectsOfType<NpcSpawnerController>().Where(s => s != Spawner).ToList();
            foreach (var spawner in enemyOfBot)
                spawner.transform.position = bot.transform.position + Vector3.right * 3f;
            Game.Execute("seconds 1.1");
            Assert.Contains(enemyOfBot, s => s.Enemies.Contains(body));

            // The damage goes to the bot itself rather than a hitbox; one frame later, no enemy
            // spawner may still hold the body.
            bot.TakeDamage(new Damage(1000));
            Game.Execute("frames 1");
            Assert.DoesNotContain(enemyOfBot, s => s.Enemies.Contains(body));
        }

        [Fact]
        public void ABotLeavesATargetThatDiedOrIsGone()
        {
            HoldBotKey("Alpha1");
            var bot = Spawner.Bots[0];
            var commander = Commanders.Single(c => c.TeamId == 2);
            // Shot by a commander, the bot turns on him, and leaves him when he dies.
            bot.TakeDamage(new Damage(5, commander));
            Assert.Same(commander, bot.CurrentAttackTarget);
            commander.TakeDamage(new Damage(100000));
            // After the commander's death, the bot's target must be either cleared or some other
            // target that is still alive.
            Assert.True(bot.CurrentAttackTarget == null || bot.CurrentAttackTarget.IsAlive);

            // Shot by the other one right after a scan around the player, it leaves him when the
            // round's end takes him away.
            var other = Commanders.Single(c => c.TeamId == 3);
            var scanned = false;
            Game.Execute("seconds 2");
            // The handler is hooked only after 2 s, and then up to 60 single frames run until the
            // next AreaScanned, so the shot below lands just after a scan.
            Spawner.AreaScanned += () => scanned = true;
            for (var frame = 0; frame < 60 && !scanned; frame++)
                Game.Execute("frames 1");
            bot.TakeDamage(new Damage(5, other));
            Assert.Same(other, bot.CurrentAttackTarget);
            // Setting the round's time left to 0 ends the round. Three frames later the commander
            // must be destroyed, as Unity's == shows, and the bot must not still target him.
            SetRoundTimeLeft(0f);
            Game.Execute("frames 3");
            Assert.True(other == null);
            Assert.NotSame(other, bot.CurrentAttackTarget);
        }

        [Fact]
        public void CommandersBuyBotsAndShootThePlayer()
        {
            // Two commanders must be present at the start of the level.
            Assert.Equal(2, Commanders.Length);
            // Shot by the player, a commander turns on him, though a turret of the player's stands
            // nearer.
            var shotCommander = Commanders.Single(c => c.TeamId == 2);
            shotCommander.TakeDamage(new Damage(10, Player));
            // A single 10-point shot from the player must at once turn the commander's agent
            // destination to within 1 unit of the player.
            Assert.True(Vector3.Distance(Player.transform.position, shotCommander.Agent.destination) < 1f);
            // Holds armour plus health as one sum, so a hit to either one counts as a shot.
            var armour = Player.CurrentArmor + Player.CurrentHealth;
            var shot = false;
            // For 20 one-second steps, no commander's money may go negative, and shot records
            // whether the player's sum ever fell below its starting value.
            for (var second = 0; second < 20; second++)
            {
                Game.Execute("seconds 1");
                Assert.All(Commanders, c => Assert.True(c.Money >= 0));
                shot |= Player.CurrentArmor + Player.CurrentHealth < armour;
            }

            // At least one commander's own spawner must have bought a bot by the end.
            Assert.Contains(Commanders, c => c.GetComponent<NpcSpawnerController>().Bots.Count > 0);
            Assert.True(shot);
        }

        /// <summary>
        /// With every turret broken, Flag2 goes to the player and Flag3 to Flag2's commander; the
        /// commander, killed, comes back at Flag3 and goes to take Flag2 back.
        /// </summary>
        private static void LoseFlag2ToThePlayer(Flag flag2, CommanderController commander)
        {
            // Each turret is broken with 100000 damage through its BuildingState.
            foreach (var turret in Object.FindObjectsOfType<TurretController>())
                turret.GetComponent<BuildingState>().TakeDamage(new Damage(100000));
            GiveFlag(flag2, 1);
            GiveFlag(GameObject.Find("Flag3").GetComponent<Flag>(), 2);
            // The commander is killed last, after both flags have changed hands.
            commander.TakeDamage(new Damage(100000));
        }

        [Fact]
        public void ACommanderRetakingAFlagBuysTurretsForItsPlacesWhenItHasTheMoney()
        {
            var commander = Commanders.Single(c => c.TeamId == 2);
            // Every other NPC is destroyed, so only this commander acts on the flags.
            foreach (var other in Object.FindObjectsOfType<NpcController>().Where(n => n != commander))
                Object.Destroy(other.gameObject);
            // The player stands out of the commander's sight.
            MovePlayer(new Vector3(-45f, 1f, -45f));
            // All flags earn 0 per second, so the commander's money changes only through the test
            // and his purchases.
            foreach (var earning in Object.FindObjectsOfType<Flag>())
                earning.Set("_moneyPerSecond", 0);
            var flag = GameObject.Find("Flag2").GetComponent<Flag>();
            var money = 800;
            // Whenever Flag2 turns to team 2, the commander's money is set to the variable money.
            // The lambda captures the variable itself, so the later values 399 and 800 apply in
            // the later rounds.
            flag.OwnerChanged += f =>
            {
                if (f.TeamId == 2)
                    commander.Set("_money", money);
            };
            var bought = new System.Collections.Generic.List<(int cost, int money)>();
            // Records each turret's cost together with the commander's money read at that event.
            commander.TurretCreateCommand += (place, turret) => bought.Add((turret.GetComponent<BuildingState>().Cost, commander.Money));
            LoseFlag2ToThePlayer(flag, commander);
            Game.Execute("seconds 90");
            Assert.Equal(2, flag.TeamId);
            Assert.Equal(2, bought.Count);
            // Each purchase must take exactly its cost. With 800 and two turrets costing 400 each,
            // the records read (400, 400) and then (400, 0).
            Assert.Equal(800 - bought[0].cost, bought[0].money);
            Assert.Equal(bought[0].money - bought[1].cost, bought[1].money);
            // Every building place under Flag2 must be filled after the first retake.
            Assert.All(flag.GetComponentsInChildren<BuildingPlace>(), p => Assert.NotNull(p.Building));

            // With less than the turrets' least price the commander places none.
            money = 399;
            LoseFlag2ToThePlayer(flag, commander);
            Game.Execute("seconds 90");
            Assert.Equal(2, flag.TeamId);
            Assert.Equal(2, bought.Count);
            // Every place must be empty, since LoseFlag2ToThePlayer broke the turrets from the
            // first round.
            Assert.All(flag.GetComponentsInChildren<BuildingPlace>(), p => Assert.Null(p.Building));

            // Turrets left on the places turn over with the flag: with no place free the commander
            // places none and goes on.
            money = 800;
            // This second handler runs after the first one. On each change to team 2, it fills
            // every empty place with the first turret prefab through the private CreateBuilding,
            // so the commander finds no free place.
            flag.OwnerChanged += f =>
            {
                foreach (var place in flag.GetComponentsInChildren<BuildingPlace>().Where(p => f.TeamId == 2 && p.Building == null))
                    typeof(BuildingPlace).GetMethod("CreateBuilding", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(place, new object[] { TeamsData.CurrentTeamsData.TurretPrefabs[0].gameObject });
            };
            LoseFlag2ToThePlayer(flag, commander);
            Game.Execute("seconds 90");
            Assert.Equal(2, flag.TeamId);
            Assert.Equal(2, bought.Count);
            // Besides buying nothing, the commander must raise no exceptions when he finds every
            // place already taken.
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ACommanderLeavingAFlagHeIsTakingMindsItNoMore()
        {
            var commander = Commanders.Single(c => c.TeamId == 2);
            // Reads the private _currentState field by reflection and compares it by its ToString,
            // so the state names in these asserts must match that value's names.
            string State() => typeof(CommanderController).GetField("_currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(commander).ToString();
            foreach (var other in Object.FindObjectsOfType<NpcController>().Where(n => n != commander))
                Object.Destroy(other.gameObject);
            foreach (var turret in Object.FindObjectsOfType<TurretController>())
                turret.GetComponent<BuildingState>().TakeDamage(new Damage(100000));
            MovePlayer(new Vector3(-45f, 1f, -45f));
            // Up to 40 half-second steps, that is 20 s, run until the commander is capturing a
            // flag.
            for (var second = 0; second < 40 && State() != "CapturingFlag"; second++)
                Game.Execute("seconds 0.5");
            // The player coming near, he stands to defend Flag3; the player gone, he goes for
            // Flag2, left neutral.
            MovePlayer(commander.transform.position + new Vector3(-20f, 1f, 0f));
            Game.Execute("seconds 1.1");
            Assert.Equal("DefendingFlag", State());
            // Flag2 is given to team 0, and with the player moved far away again the commander
            // must be LookingForFlag within 1.1 s.
            GiveFlag(GameObject.Find("Flag2").GetComponent<Flag>(), 0);
            MovePlayer(new Vector3(-45f, 1f, -45f));
            Game.Execute("seconds 1.1");
            Assert.Equal("LookingForFlag", State());

            // Flag3 turning his does not call him back to place turrets there.
            commander.Set("_money", 800);
            // The state is checked at once, with no frames run, so this holds only for the
            // immediate effect of the ownership change.
            GiveFlag(GameObject.Find("Flag3").GetComponent<Flag>(), 2);
            Assert.Equal("LookingForFlag", State());
        }

        [Fact]
        public void ACommanderWithoutAFlagIsOut()
        {
            var commander = Commanders.Single(c => c.TeamId == 2);
            var teamOut = -1;
            // teamOut stays -1 until CommandDied reports a team.
            commander.CommandDied += team => teamOut = team;
            // With money to spend by his flag he buys bots; dead, he stops, and his agent stays off.
            commander.Set("_money", 1000);
            // One frame after getting 1000 money, the commander must be buying bots.
            Game.Execute("frames 1");
            Assert.True(commander.IsBuyingBots);
            commander.TakeDamage(new Damage(10000));
            Game.Execute("frames 2");
            // Two frames after his death, the commander's agent must be disabled.
            Assert.False(commander.Agent.enabled);
            Game.Execute("seconds 12");
            // After 12 s he is alive again and teamOut is still -1, so dying while his team still
            // holds a flag does not put him out.
            Assert.True(commander.IsAlive);
            Assert.Equal(-1, teamOut);

            // Killed in a dash, he ends it with his agent still off.
            for (var frame = 0; frame < 750 && !commander.GetComponent<TrailRenderer>().emitting; frame++)
                Game.Execute("frames 1");
            Assert.True(commander.GetComponent<TrailRenderer>().emitting);
            commander.TakeDamage(new Damage(10000));
            Game.Execute("seconds 0.5");
            // Killed in mid-dash, the commander must still have his agent disabled 0.5 s later.
            Assert.False(commander.Agent.enabled);
            Game.Execute("seconds 12");
            Assert.True(commander.IsAlive);

            var flag = GameObject.Find("Flag2").GetComponent<Flag>();
            // With Flag2 given to team 1, this death must put him out: CommandDied reports team 2,
            // Flag2 stays with team 1, and the object is destroyed within 12 s.
            GiveFlag(flag, 1);
            commander.TakeDamage(new Damage(10000));
            Game.Execute("seconds 12");
            Assert.Equal(2, teamOut);
            Assert.Equal(1, flag.TeamId);
            Assert.True(commander == null);
            // IsDestroyed is read through the same reference that Unity's == already reports as
            // null.
            Assert.True(commander.IsDestroyed);
        }
    }
}
