using Steamworks;
using System.Collections.Generic;
using UnityEngine;

#if !VISUAL_STUDIO
#pragma warning disable CS1591
#endif

namespace Solrovik
{
    public class SteamAchivementController : Singleton<SteamAchivementController>
    {
        [SerializeField] private List<string> achiveCollection = new List<string>();
        [SerializeField] private List<Achive> _achives = new List<Achive>();

        [Header("DEBUG")]
        [SerializeField] private bool isAchivesUpdated = false;
        public bool ClearAchivesAndStatistic = false;

        // Get current steam status of [SteamUserStats.cs] class

        // Requested once; the answer is kept.
        private bool? _statRecived;
        private bool _isStatRecived => _statRecived ??= SteamUserStats.RequestCurrentStats();
        public bool IsStatRecived => _isStatRecived;

        private void Update()
        {
            UpdateAchives();
            SetAchivesByStatistics();

            if (ClearAchivesAndStatistic)
            {
                StatisticsManager.SetToZeroStatisticsForGame();
                StatisticsManager.SetToZeroTotalStatistics();
                _achives.ForEach((achive)=>{if (achive.State) SetAchivementState(achive.Name, AchivementState.CLEAR); });
                ClearAchivesAndStatistic = false;
            }
        }

        private void SetAchivesByStatistics()
        {
            _achives.ForEach((achive) =>
            {
                if (!achive.State)
                {
#pragma warning disable IDE0054
                    bool isAchieved = StatisticsManager.TotalAmountKilledEnemies >= 1;
                    // Kill
                    isAchieved = !isAchieved ? false : achive.Name == "kill" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("kill", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountKilledEnemies >= 10;
                    isAchieved = !isAchieved ? false : achive.Name == "kill10" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("kill10", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountKilledEnemies >= 50;
                    isAchieved = !isAchieved ? false : achive.Name == "kill50" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("kill50", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountKilledEnemies >= 100;
                    isAchieved = !isAchieved ? false : achive.Name == "kill100" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("kill100", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountKilledEnemies >= 250;
                    isAchieved = !isAchieved ? false : achive.Name == "kill250" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("kill250", AchivementState.SET);
                    }

                    // Money

                    isAchieved = StatisticsManager.TotalAmountEarnedMoneys >= 1000;
                    isAchieved = !isAchieved ? false : achive.Name == "money1000" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("money1000", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountEarnedMoneys >= 10000;
                    isAchieved = !isAchieved ? false : achive.Name == "money10000" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("money10000", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountEarnedMoneys >= 50000;
                    isAchieved = !isAchieved ? false : achive.Name == "money50000" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("money50000", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountEarnedMoneys >= 100000;
                    isAchieved = !isAchieved ? false : achive.Name == "money100000" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("money100000", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountEarnedMoneys >= 500000;
                    isAchieved = !isAchieved ? false : achive.Name == "money500000" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("money500000", AchivementState.SET);
                    }

                    // Headshot
                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 1;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 10;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper10" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper10", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 50;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper50" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper50", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 100;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper100" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper100", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 200;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper200" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper200", AchivementState.SET);
                    }

                    isAchieved = StatisticsManager.TotalAmountHeadshots >= 500;
                    isAchieved = !isAchieved ? false : achive.Name == "sniper500" ? true : false;
                    if (isAchieved)
                    {
                        SetAchivementState("sniper500", AchivementState.SET);
                    }
#pragma warning restore IDE0054
                }
            });
        }
        public enum AchivementState { SET, CLEAR }

        public void UpdateAchiveState() => isAchivesUpdated = false;

        public void SetAchivementState(string achName, AchivementState state)
        {
            if (_isStatRecived)
            {
                // Get status of SteamAchive Is it receved?
                if (!SteamUserStats.GetAchievement(achName, out bool steamAchiveState)) return;

                switch (state)
                {
                    case AchivementState.SET:
                        if (!steamAchiveState)
                            SteamUserStats.SetAchievement(achName);
                        break;
                    case AchivementState.CLEAR:
                        SteamUserStats.ClearAchievement(achName);
                        break;
                    default:
                        break;
                }

                SaveStoreStats();
                UpdateAchiveState();
            }
        }


        public void SaveStoreStats()
        {
            if (_isStatRecived) SteamUserStats.StoreStats();
        }

        private void UpdateAchives()
        {
            if (_isStatRecived && !isAchivesUpdated)
            {
                _achives.Clear();
                foreach (string achive in achiveCollection)
                {
                    if (SteamUserStats.GetAchievement(achive, out bool state))
                        _achives.Add(new Achive(achive, state));
                }

                isAchivesUpdated = true;
            }
        }

        [System.Serializable]
        public struct Achive
        {
            public string Name;
            public bool State;


            public Achive(string achName, bool state)
            {
                this.Name = achName;
                this.State = state;
            }
        }
    }
}
