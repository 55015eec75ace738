/*
 * Keeps the round score and money for each team from flag ownership and ends the round when time
 * runs out or all commanders but one team's have died. Awake finds the flags, builds one entry per
 * team from each flag whose StartingOwner is above zero, and recounts owned flags whenever a flag
 * changes owner. Each second Update adds points for every owned flag and reports each team's money
 * per second, while the round clock counts down. At round end it shows a win or lose screen, tells
 * GameManager, and then waits for Space to reload the scene or Cancel to quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrovik
{
    [DisallowMultipleComponent]
    public sealed class GamePointsCounter : MonoBehaviour
    {
        #region Private variables

        private const float POINTS_COUNT_TIME = 1;
        private const int PLAYER_POINTS_DEVIDER = 1;
        /// <summary>
        /// Compared with the loop position in TeamIndexes, not with a team id, so it picks the
        /// first and lowest team id.
        /// </summary>
        private const int PLAYER_TEAM_INDEX = 0;

        [SerializeField] private int _pointsPerSecond = default;
        [SerializeField] private float _roundTime = default; 

        private Flag[] _flagsOnScene = default;
        private Dictionary<int, TeamPoints> _teamDatas = default;
        private Dictionary<int, int> _moneyDatas = default;
        private CommanderController[] _commandersNpc = default;
        private InputController _input = default;
        private int _amountTeamsDead = default;
        private float _pointsCountTimer = default;

        #endregion

        #region  properties and events

        public event Action PointsChanged = default;
        public event Action<int> RoundEnded = default;
        public event Action<Dictionary<int, int>> MoneyAdded = default;
        public Flag[] FlagsOnScene => _flagsOnScene;
        public float RoundTime => _roundTime;
        /// <summary>
        /// Both clocks are clamped to 0 to RoundTime.
        /// </summary>
        public float TimeSinceRoundStart { get; private set; }
        public float TimeLeftTillRoundEnd { get; private set; }
        public bool IsRoundEnded { get; private set; }
        public int[] TeamIndexes { get; private set; }

        #endregion
        /// <summary>
        /// Stored by value in _teamDatas, so every change writes a whole new entry back into the
        /// dictionary.
        /// </summary>
        private struct TeamPoints
        {
            public List<Flag> FlagsList;
            public int PointsAmount;

            #region  get properties and ctor
            public int FlagsAmount => FlagsList.Count;
            /// <summary>
            /// Sums the money rate of every flag the team now owns.
            /// </summary>
            public int MoneyPerSecond => FlagsList.Select(x => x.MoneyPerSecond).Sum();
            
            public TeamPoints(List<Flag> flagsList, int pointsAmount)
            {
                FlagsList = flagsList;
                PointsAmount = pointsAmount;
            }
            #endregion

        }

        #region Monobehaviour callbacks in GamePointsCounter

        private void Awake()
        {
            GetInput();
            GetFlags();
            GetTeams();
            // Needs TeamIndexes from GetTeams, so it has to come after it.
            CountFlagsAmount();

            SubscribeEvents();
        }

        private void Start()
        {
            // Done in Start so commanders created in other objects' Awake are found.
            GetCommanders();
            SubscribeCommandDieEvents();

            TimeLeftTillRoundEnd = RoundTime;
        }

        private void Update()
        {
            if (IsRoundEnded)
            {
                return;
            }

            CountGamePoints();
            CountRoundTime();
        }

        private void OnDestroy()
        {
            UnsubscribeEvents();
            UnsubscribeCommandDieEvents();
        }

        #endregion

        #region Control - GameCounter by side callbacks

        public int GetPointsAmountForTeam(int teamIndex)
        {
            // Throws KeyNotFoundException for a team id that had no starting flag.
            return _teamDatas[teamIndex].PointsAmount;
        }

        public int GetFlagsAmountForTeam(int teamIndex)
        {
            return _teamDatas[teamIndex].FlagsAmount;
        }
        #endregion

        #region Local methods
        private void GetInput()
        {
            _input = FindObjectOfType<InputController>();
        }

        private void GetFlags()
        {
            _flagsOnScene = FindObjectsOfType<Flag>();
        }

        private void SubscribeEvents()
        {
            foreach (var point in _flagsOnScene)
            {
                point.OwnerChanged += OnPointOwnerChanged;
            }
        }

        private void SubscribeCommandDieEvents()
        {
            foreach (var commander in _commandersNpc)
            {
                commander.CommandDied += OnCommandDie;
            }
        }

        private void UnsubscribeCommandDieEvents()
        {
            foreach (var commander in _commandersNpc)
            {
                commander.CommandDied -= OnCommandDie;
            }
        }

        private void UnsubscribeEvents()
        {
            foreach (var point in _flagsOnScene)
            {
                point.OwnerChanged -= OnPointOwnerChanged;
            }

            _input.SpacePressed -= RepeatGame;
            _input.CancelPressed -= ExitGame;          
        }

        private void GetTeams()
        {
            _teamDatas = new Dictionary<int, TeamPoints>();
            _moneyDatas = new Dictionary<int, int>();

            // Each team must start with exactly one flag: Dictionary.Add throws if two flags share
            // a StartingOwner.
            foreach (Flag team in FlagsOnScene.Where(x => x.StartingOwner > 0).OrderBy(x => x.StartingOwner))
            {
                _teamDatas.Add(team.StartingOwner, new TeamPoints(new List<Flag> { team }, 0));
                _moneyDatas.Add(team.StartingOwner, 0);
            }

            TeamIndexes = _teamDatas.Keys.ToArray();
        }

        private void GetCommanders()
        {
            _commandersNpc = FindObjectsOfType<CommanderController>();
        }
        #endregion

        #region Additional methods
        private void OnPointOwnerChanged(Flag point) => CountFlagsAmount();

        private void OnCommandDie(int index)
        {
            _amountTeamsDead++;

            // Example: with 4 teams the third commander death ends the round.
            if (_amountTeamsDead == _teamDatas.Keys.Count - 1)
            {
                NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true; //external singleton player locked
                // The round ends with the player's team as the winner.
                IsRoundEnded = true;
                RoundEnded?.Invoke(NetPlayerSingleton<PlayerController>.Instance.TeamId);
                HUDController.Instance.WinScreen.SetActive(true);
                GameManager.Instance.EndGame(true);

                _input.SpacePressed += RepeatGame;
                _input.CancelPressed += ExitGame;
            }
        }

        /// <summary>
        /// Rebuilds each team's flag list from current ownership and keeps its points; with 3 flags
        /// owned by team 2, FlagsAmount for team 2 becomes 3.
        /// </summary>
        private void CountFlagsAmount()
        {
            for (int i = 0; i < TeamIndexes.Length; i++)
            {
                _teamDatas[TeamIndexes[i]] = new TeamPoints(_flagsOnScene.Where(x => x.TeamId == TeamIndexes[i]).ToList(), _teamDatas[TeamIndexes[i]].PointsAmount);
            }
        }

        private void CountGamePoints()
        {
            // The timer starts at 0, so the first points are given on the first Update and then
            // once per second; any time past zero is dropped.
            _pointsCountTimer -= Time.deltaTime;

            if (_pointsCountTimer <= 0)
            {
                AddPoints();
                _pointsCountTimer = POINTS_COUNT_TIME;
            }
        }

        private void AddPoints()
        {
            for (int i = 0; i < TeamIndexes.Length; i++)
            {
                // Integer maths: pointsPerSecond 5 and 3 flags add 15 points. The divider is 1, so
                // the player team gets the same.
                _teamDatas[TeamIndexes[i]] = new TeamPoints(_teamDatas[TeamIndexes[i]].FlagsList, _teamDatas[TeamIndexes[i]].PointsAmount + _pointsPerSecond / (i == PLAYER_TEAM_INDEX ? PLAYER_POINTS_DEVIDER : 1) * _teamDatas[TeamIndexes[i]].FlagsAmount);
                // Overwritten, not added: each entry is the team's current money per second, which
                // listeners receive through MoneyAdded.
                _moneyDatas[TeamIndexes[i]] = _teamDatas[TeamIndexes[i]].MoneyPerSecond;
            }

            PointsChanged?.Invoke();
            MoneyAdded?.Invoke(_moneyDatas);
        }


        private void CountRoundTime()
        {
            // The clock is clamped at 0, so the Update after it reaches zero ends the round.
            if (TimeLeftTillRoundEnd <= 0)
            {
                UnsubscribeCommandDieEvents();

                // All team keys are above zero, so the filter keeps every team; the one with the
                // most points wins.
                int teamWinnerIndex = _teamDatas.Where(x => x.Key != PLAYER_TEAM_INDEX).OrderByDescending(x => x.Value.PointsAmount).First().Key;

                RoundEnded?.Invoke(teamWinnerIndex);

                if (teamWinnerIndex == NetworkGameController.LocalPlayerController.TeamId)
                {
                    HUDController.Instance.WinScreen.SetActive(true);
                }
                else
                {
                    HUDController.Instance.LoseScreen.SetActive(true);
                }
                GameManager.Instance.EndGame(teamWinnerIndex == NetworkGameController.LocalPlayerController.TeamId);

                _input.SpacePressed += RepeatGame;
                _input.CancelPressed += ExitGame;

                // Set last; from then on Update returns at once and no more points or time are
                // counted.
                IsRoundEnded = true;
            }
            else
            {
                TimeSinceRoundStart = Mathf.Clamp(TimeSinceRoundStart + Time.deltaTime, 0, RoundTime);
                TimeLeftTillRoundEnd = Mathf.Clamp(TimeLeftTillRoundEnd - Time.deltaTime, 0, RoundTime);
            }
        }

        private void ExitGame()
        {
            Application.Quit();
        }

        private void RepeatGame()
        {
            SceneLoadingManager.Instance.LoadLevel(SceneLoadingManager.Instance.GetCurrentSceneIndex());
        }
        #endregion
    }
} 
