/*
 * Keeps player statistics at two levels: lifetime totals stored through StatisticsMemory and
 * DataSaver, and per-game counters held only in static memory. The methods ending in Statistic add
 * to the per-game counter and then to the total. A total's getter reloads from storage and its
 * setter writes back, so each update is one read and one write. Per-game counters are statics, so
 * they survive scene loads and are cleared by SetToZeroStatisticsForGame; totals are cleared by
 * SetToZeroTotalStatistics.
 */
using System.Collections.Generic;
using sdf;
using UnityEngine;

namespace Solrovik
{
    public static class StatisticsManager
    {
        /// <summary>
        /// Twelve ascending values; readonly fixes the list reference but not its contents.
        /// </summary>
        public static readonly List<int> levelGradations = new List<int> { 500, 1900, 2650, 3450, 4400, 5300, 7000, 9350, 12190, 15660, 19800, 24530 };
        
        /// <summary>
        /// The backing field only caches the last value read or written; the getter always reloads
        /// from storage.
        /// </summary>
        private static string _CharacterName;
        public static string CharacterName
        {
            get
            {
                // If nothing is stored yet, GetStringStatisticValue creates an empty entry as a
                // side effect of this read.
                _CharacterName = StatisticsMemory.GetStringStatisticValue("CharacterName");
                return _CharacterName;
            }
            set
            {
                _CharacterName = value;
                StatisticsMemory.SaveStringStatisticValue("CharacterName", _CharacterName);
            }
        }
        
        private static int _TotalAmountEarnedMoneys;
        public static int TotalAmountEarnedMoneys
        {
            get
            {
                // Every read goes to storage, so a change made there by other code is seen at
                // once.
                _TotalAmountEarnedMoneys = StatisticsMemory.GetStatisticValue("TotalAmountEarnedMoneys");
                return _TotalAmountEarnedMoneys;
            }
            private set
            {
                _TotalAmountEarnedMoneys = value;
                StatisticsMemory.SaveStatisticValue("TotalAmountEarnedMoneys", _TotalAmountEarnedMoneys);
            }
        }
        
        private static int _TotalAmountKilledEnemies;
        public static int TotalAmountKilledEnemies
        {
            get
            {
                _TotalAmountKilledEnemies = StatisticsMemory.GetStatisticValue("TotalAmountKilledEnemies");
                return _TotalAmountKilledEnemies;
            }
            private set
            {
                _TotalAmountKilledEnemies = value;
                StatisticsMemory.SaveStatisticValue("TotalAmountKilledEnemies", _TotalAmountKilledEnemies);
            }
        }
        
        private static int _TotalAmountHeadshots;
        public static int TotalAmountHeadshots
        {
            get
            {
                _TotalAmountHeadshots = StatisticsMemory.GetStatisticValue("TotalAmountHeadshots");
                return _TotalAmountHeadshots;
            }
            private set
            {
                _TotalAmountHeadshots = value;
                StatisticsMemory.SaveStatisticValue("TotalAmountHeadshots", _TotalAmountHeadshots);
            }
        }

        /// <summary>
        /// Held in memory only: these start at 0 each application run and are never saved.
        /// </summary>
        public static int AmountKilledEnemiesForGame     { get; private set; }
        public static int AmountEarnedMoneysForGame      { get; private set; }
        public static int AmountHeadshotsForGame         { get; private set; }

        private static int _TotalAmountStructuresBuilt;

        public static int TotalAmountStructuresBuilt
        {
            get
            {
                _TotalAmountStructuresBuilt = StatisticsMemory.GetStatisticValue("TotalAmountStructuresBuilt");
                return _TotalAmountStructuresBuilt;
            }
            private set
            {
                _TotalAmountStructuresBuilt = value;
                StatisticsMemory.SaveStatisticValue("TotalAmountStructuresBuilt", _TotalAmountStructuresBuilt);
            }
        }
        /// <summary>
        /// Resets only through SetToZeroStatisticsForGame.
        /// </summary>
        public static int AmountStructuresBuiltForGame   { get; private set; }
        
        public static void SetToZeroStatisticsForGame()
        {
            AmountKilledEnemiesForGame = 0;
            AmountStructuresBuiltForGame = 0;
            AmountEarnedMoneysForGame = 0;
            AmountHeadshotsForGame = 0;
        }
        
        public static void SetToZeroTotalStatistics()
        {
            // Each assignment goes through a setter, so a 0 is written to storage for every total.
            TotalAmountKilledEnemies = 0;
            TotalAmountStructuresBuilt = 0;
            TotalAmountEarnedMoneys = 0;
            TotalAmountHeadshots = 0;
        }

        public static void IncreaseKillsStatistic(int value = 1)
        {
            IncreaceAmountKilledEnemiesForGame(value);
            // The += reads the stored total, adds to it and saves the result: a stored 7 plus 3
            // writes "10".
            TotalAmountKilledEnemies += value;
        }

        /// <summary>
        /// Adds to the per-game count only; the saved total is left unchanged.
        /// </summary>
        public static void IncreaceAmountKilledEnemiesForGame(int value = 1)
        {
            AmountKilledEnemiesForGame += value;
        }
        
        public static void IncreaseEarnedMoneyStatistic(int value)
        {
            IncreaseAmountEarnedMoneysForGame(value);
            TotalAmountEarnedMoneys += value;
        }
        
        public static void IncreaseAmountEarnedMoneysForGame(int value)
        {
            AmountEarnedMoneysForGame += value;
        }
        
        public static void IncreaseHeadshotsStatistic(int value = 1)
        {
            IncreaseHeadshotsStatisticForGame(value);
            TotalAmountHeadshots += value;
        }
        
        public static void IncreaseHeadshotsStatisticForGame(int value)
        {
            AmountHeadshotsForGame += value;
        }

        /// <summary>
        /// Updates both counters directly; unlike the other combined increase methods, it has no
        /// default value.
        /// </summary>
        public static void IncreaseStructuresBuiltStatistic(int value)
        {
            AmountStructuresBuiltForGame += value;
            TotalAmountStructuresBuilt += value;
        }
        
        public static class StatisticsMemory
        {
            public static void SaveStringStatisticValue(string key, string statistic)
            {
                DataSaver.SaveData(key, statistic);
            }

            public static void SaveStatisticValue(string key, int statistic)
            {
                DataSaver.SaveData(key, statistic.ToString());
            }
            
            public static int GetStatisticValue(string key)
            {
                // A missing key is seeded with "0", so reading a statistic also creates it in
                // storage.
                if (!DataSaver.HasSavedKey(key))
                {
                    DataSaver.SaveData(key, "0");
                }

                // A stored value that isn't an integer reads as 0 but stays unchanged in storage.
                if (int.TryParse(DataSaver.GetSavedDataByKey(key), out var result))
                {
                    return result;
                }
                else
                {
                    return 0;
                }
            }
            
            public static string GetStringStatisticValue(string key)
            {
                if (!DataSaver.HasSavedKey(key))
                {
                    // Seeds a missing key with an empty string before reading it back.
                    DataSaver.SaveData(key, "");
                }

                return DataSaver.GetSavedDataByKey(key);
            }
        }
    }
}
