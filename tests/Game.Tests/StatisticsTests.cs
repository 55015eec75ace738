/*
 * Checks the statistics a match feeds. One shot at a nearly dead commander raises the per-match
 * and total counts of kills, headshots and earned money, and rebuilding a destroyed building
 * raises structures built. After a restart and a new match the totals remain while the per-match
 * counts return to zero. The results window shows the match figures, and Steam achievements unlock
 * once and are wiped by a clear flag.
 */
using System.Linq;
using Solrovik;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class StatisticsTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test begins 10 frames into a freshly
        /// started match.
        /// </summary>
        public StatisticsTests()
        {
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 10");
        }

        private static PlayerController Player => NetworkGameController.LocalPlayerController;

        /// <summary>A commander close in front of the player's eyes, nearly dead.</summary>
        private static CommanderController WeakEnemyAhead()
        {
            // Every NPC is destroyed first so the spawned commander is the only unit that can be
            // hit or credited.
            foreach (var enemy in Object.FindObjectsOfType<NpcController>())
                Object.Destroy(enemy.gameObject);
            var flag = GameObject.Find("Flag2").GetComponent<Flag>();
            var commander = Object.Instantiate(TeamsData.CurrentTeamsData.CommanderPrefabs[0].gameObject, flag.SpawnObject.position, Quaternion.identity, flag.transform).GetComponent<CommanderController>();
            // With its navigation agent off the commander stays where it is put instead of walking
            // away.
            commander.Agent.enabled = false;
            commander.transform.position = new Vector3(Player.transform.position.x, 0f, Player.transform.position.z + 6f);
            // 290 damage leaves it so low that the single shot the tests fire kills it.
            commander.TakeDamage(new Damage(290));
            return commander;
        }

        [Fact]
        public void KillsHeadShotsMoneyAndStructuresCountForTheMatchAndTheTotals()
        {
            var commander = WeakEnemyAhead();
            Game.Execute("frames 2");
            // One down and up of the left mouse button fires exactly one shot.
            Game.Execute("key Mouse0 down");
            Game.Execute("key Mouse0 up");
            Game.Execute("frames 10");
            Assert.False(commander.IsAlive);
            Assert.Equal(1, StatisticsManager.AmountKilledEnemiesForGame);
            Assert.Equal(1, StatisticsManager.TotalAmountKilledEnemies);
            Assert.Equal(1, StatisticsManager.AmountHeadshotsForGame);
            Assert.Equal(1, StatisticsManager.TotalAmountHeadshots);
            Assert.True(StatisticsManager.AmountEarnedMoneysForGame > 0);
            Assert.Equal(StatisticsManager.AmountEarnedMoneysForGame, StatisticsManager.TotalAmountEarnedMoneys);

            var place = GameObject.Find("Flag1").GetComponentsInChildren<BuildingPlace>()[0];
            // 1000 damage destroys the flag's first building. The two seconds let the place become
            // free before the player stands on it and opens the building shop with M.
            place.BuildingState.TakeDamage(new Damage(1000));
            Game.Execute("seconds 2");
            MovePlayer(place.transform.position + Vector3.up);
            Game.Execute("frames 5");
            Game.Execute("key M down");
            Game.Execute("key M up");
            Game.Execute("frames 3");
            Game.Execute("click Canvas/BuildingShop/Interface/Turret1");
            Assert.Equal(1, StatisticsManager.AmountStructuresBuiltForGame);
            Assert.Equal(1, StatisticsManager.TotalAmountStructuresBuilt);

            // Restarting and entering a new match shows which counters persist: the totals stay at
            // 1 while the per-match ones restart.
            Game.Start();
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 10");
            Assert.Equal(1, StatisticsManager.TotalAmountKilledEnemies);
            Assert.Equal(1, StatisticsManager.TotalAmountStructuresBuilt);
            Assert.Equal(0, StatisticsManager.AmountKilledEnemiesForGame);
            Assert.Equal(0, StatisticsManager.AmountStructuresBuiltForGame);
        }

        [Fact]
        public void TheResultsWindowShowsTheMatchsKillsAndMoney()
        {
            WeakEnemyAhead();
            Game.Execute("frames 2");
            Game.Execute("key Mouse0 down");
            Game.Execute("key Mouse0 up");
            Game.Execute("frames 10");
            // With 0.1 seconds left the round ends within the next frames. Which end screen
            // appears depends on the winner, so the test clicks Results on whichever is active.
            SetRoundTimeLeft(0.1f);
            Game.Execute("frames 10");
            var screen = Host.Game.Find("Canvas/_winScreen").activeInHierarchy ? "_winScreen" : "_loseScreen";
            Game.Execute($"click Canvas/{screen}/Results");
            Assert.True(Host.Game.Find("Canvas/Results").activeSelf);
            Assert.Equal("1", TextAt("Canvas/Results/Kills"));
            Assert.Equal(StatisticsManager.AmountEarnedMoneysForGame.ToString(), TextAt("Canvas/Results/Money"));
        }

        [Fact]
        public void TotalsPastAThresholdUnlockTheirAchievementOnce()
        {
            WeakEnemyAhead();
            Game.Execute("frames 2");
            Game.Execute("key Mouse0 down");
            Game.Execute("key Mouse0 up");
            Game.Execute("frames 10");
            Assert.Contains("kill", SteamUserStats.Achieved);
            Assert.Contains("sniper", SteamUserStats.Achieved);
            Assert.DoesNotContain("kill10", SteamUserStats.Achieved);
            // The store count is captured so that ten more frames without new progress can be
            // shown to cause no further store.
            var stores = SteamUserStats.StoreCount;
            Game.Execute("frames 10");
            Assert.Equal(stores, SteamUserStats.StoreCount);

            // Setting this flag makes the controller clear unlocked achievements and reset the
            // total kills within its next frames.
            Object.FindObjectOfType<SteamAchivementController>().ClearAchivesAndStatistic = true;
            Game.Execute("frames 2");
            Assert.Empty(SteamUserStats.Achieved);
            Assert.Equal(0, StatisticsManager.TotalAmountKilledEnemies);
        }
    }
}
