/*
 * Runs a capture point: it tracks the commanders and bots standing in its trigger, counts them per
 * team and raises or lowers a flag mesh to match. Trigger callbacks, unit death events and
 * commander death events keep _units current, and each change calls RecountTeamCounts, which works
 * out the leading team and its lead over all other teams together. Update calls ControlFlag, which
 * lowers the flag while a rival leads, hands the temporary owner (and flag material) to the leader
 * at the bottom, raises it again, and makes the temporary owner the full owner at the top. Changes
 * of progress, temporary owner and owner are announced through events, and a main base never moves
 * its flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrovik
{
    public sealed class Flag : MonoBehaviour, ITargetable
    {
        #region Private variables - Flag

        /// <summary>
        /// Local height of the flag mesh at full raise; progress is its current height divided by
        /// this value.
        /// </summary>
        private const float TOP_FLAG_POINT_Y = 2.4f;

        [SerializeField] private Transform _flagObject = default;
        [SerializeField] private Transform _spawnObject = default;
        [SerializeField] private int _pointIndex = default;
        [SerializeField] private int _startingOwner = default;
        [SerializeField] private int _moneyPerSecond = default;
        [SerializeField] private float _speedPerUnitDown = default;
        [SerializeField] private float _speedPerUnitUp = default;
        [SerializeField] private bool _isMainBase = default;
        private MeshRenderer _flagRenderer = default;
        /// <summary>
        /// Units now inside the trigger, each at most once, with this flag subscribed to its Died
        /// event while it is listed.
        /// </summary>
        private List<ITargetable> _units = default;
        #endregion

        /// <summary>
        /// Per-team head count inside the trigger; keys 0 to 4 exist from Awake, but only 1 to 4
        /// are ever recounted, so key 0 stays 0.
        /// </summary>
        private Dictionary<int, int> _teamsCount = default;
        private List<KeyValuePair<int, int>> _sortedTeams = default;
        private CommanderController[] _commanders = default;
        private Vector3 _flagPosition = default;
        private float _progress = default;
        private int _teamOwnerId = default;
        private int _temporaryOwnerId = default;
        /// <summary>
        /// Units of the leading team minus all other counted units together, never below zero; it
        /// scales flag speed when units are present.
        /// </summary>
        private int _unitsPrevailDelta = default;
        /// <summary>
        /// Only updated while the lead is above zero, so on a tie it keeps the last leader.
        /// </summary>
        private int _teamPrevailId = default;

        #region Additional properties and events.
        public event Action<Flag> OwnerChanged = default;

        public event Action<Flag> TemporaryOwnerChanged = default;

        public event Action<Flag> ProgressChanged = default;
        #endregion

        /// <summary>
        /// Always null: a flag has nothing to damage.
        /// </summary>
        public ITakeDamage Damagable => null;
        public TargetType TargetType => TargetType.Flag;
        public Transform SpawnObject => _spawnObject;
        public Transform Transform => transform;

        public float FlagProgress
        {
            get
            {
                return _progress;
            }
            set
            {
                // The event fires only when the value actually changes, so holding still at the
                // top or bottom raises no events.
                if (value != _progress)
                {
                    _progress = value;
                    ProgressChanged?.Invoke(this);
                }
            }
        }

        public int StartingOwner => _startingOwner;
        public int PointIndex => _pointIndex;
        public int TemporaryOwnerId => _temporaryOwnerId;
        public int TeamId => _teamOwnerId;
        public int MoneyPerSecond => _moneyPerSecond;
        public bool IsMainBase => _isMainBase;

        #region Monobehaviour callbacks in Flag

        private void Awake()
        {
            _units = new List<ITargetable>();
            _teamsCount = new Dictionary<int, int>()
            {
                { 0, 0 },
                { 1, 0 },
                { 2, 0 },
                { 3, 0 },
                { 4, 0 }
            };

            // The cached position starts at the top.
            _flagPosition = new Vector3(0, TOP_FLAG_POINT_Y, 0);
            // Must run before SetTemporaryFlagOwner, which assigns a material to this renderer.
            _flagRenderer = _flagObject.GetComponentInChildren<MeshRenderer>(true);

            SetTemporaryFlagOwner(_startingOwner);
            SetTotalFlagOwner(_startingOwner);
            // Reads the flag object's transform rather than _flagPosition, so the first progress
            // comes from where the mesh sits in the scene.
            SetFlagProgress();
        }

        private void Start()
        {
            // Commanders are found in Start so that objects in the scene have finished Awake; the
            // array is also needed for unsubscribing in OnDestroy.
            _commanders = FindObjectsOfType<CommanderController>();
            SubscribeEvents();
        }

        private void Update()
        {
            ControlFlag();
        }

        private void OnDestroy()
        {
            UnsibscribeEvents();
        }

        #endregion

        #region Physic callbacks

        private void OnTriggerEnter(Collider other)
        {
            // A collider may carry the unit itself or a damage receiver that points back to its
            // unit through Target.
            if (other.TryGetComponent(out ITargetable unit))
            {
                OnUnitEnter(unit);
            }
            else if (other.TryGetComponent(out ITakeDamage damagable))
            {
                OnUnitEnter(damagable.Target);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            // Runs for each collider inside the trigger each physics step, sweeping out units that
            // were destroyed without an exit callback.
            OnUnitsStay();
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out ITargetable unit))
            {
                OnUnitExit(unit);
            }
            else if (other.TryGetComponent(out ITakeDamage damagable))
            {
                OnUnitExit(damagable.Target);
            }
        }

        #endregion

        #region Control - flag through side callbacks

        private void SubscribeEvents()
        {
            for (int i = 0; i < _commanders.Length; i++)
            {
                _commanders[i].CommandDied += OnCommanderDied;
            }
        }

        private void UnsibscribeEvents()
        {
            for (int i = 0; i < _commanders.Length; i++)
            {
                _commanders[i].CommandDied -= OnCommanderDied;
            }
        }

        private void OnCommanderDied(int teamId)
        {
            if (_units.Count > 0)
            {
                bool isRecount = false;


                // Goes backwards so removals do not shift the entries still to be checked.
                for (int i = _units.Count - 1; i >= 0; i--)
                {
                    if (_units[i].TeamId == teamId)
                    {
                        RemoveUnitFromList(_units[i]);
                        isRecount = true;
                    }
                }

                if (isRecount)
                {
                    RecountTeamCounts();
                }
            }

        }

        private void OnUnitEnter(ITargetable unit)
        {
            // Other target types are ignored and never counted.
            if (unit.TargetType == TargetType.Commander || unit.TargetType == TargetType.Bot)
            {
                AddUnitToList(unit);
                RecountTeamCounts();
            }
        }


        private void OnUnitsStay()
        {
            bool isRecount = false;

            for (int i = _units.Count - 1; i >= 0; i--)
            {
                // Compared as a Unity object, a destroyed unit equals null while its reference is
                // still in the list.
                if ((_units[i] as UnityEngine.Object) == null)
                {
                    RemoveUnitFromList(_units[i]);
                    isRecount = true;
                }
            }

            if (isRecount)
            {
                RecountTeamCounts();
            }
        }

        private void OnUnitExit(ITargetable unit)
        {
            if (unit.TargetType == TargetType.Commander || unit.TargetType == TargetType.Bot)
            {
                RemoveUnitFromList(unit);
                RecountTeamCounts();
            }
        }

        private void AddUnitToList(ITargetable unit)
        {
            // A unit with several colliders triggers several enters; this check keeps it listed
            // and subscribed only once.
            if (!_units.Contains(unit))
            {
                unit.Damagable.Died += OnUnitDie;
                _units.Add(unit);
            }
        }
        private void RemoveUnitFromList(ITargetable unit)
        {
            // Also runs for units that are not listed, such as an exit after death; removing an
            // absent handler or item does nothing.
            unit.Damagable.Died -= OnUnitDie;
            _units.Remove(unit);
        }

        private void OnUnitDie(ITakeDamage damagable)
        {
            RemoveUnitFromList(damagable.Target);
            RecountTeamCounts();
        }

        private void RecountTeamCounts()
        {
            // Units of any team id other than 1 to 4 stay in _units but are not counted.
            _teamsCount[1] = _units.Where(x => x.TeamId == 1).Count();
            _teamsCount[2] = _units.Where(x => x.TeamId == 2).Count();
            _teamsCount[3] = _units.Where(x => x.TeamId == 3).Count();
            _teamsCount[4] = _units.Where(x => x.TeamId == 4).Count();

            CountPrevailUnits();
        }
        /// <summary>
        /// Speed scales with the unit lead: a lead of 3 at 0.5 per unit raises the flag 1.5 per
        /// second; with no units it moves at the base speed, and with no lead it stays.
        /// </summary>
        private void MoveFlagUp(bool doMoveWithoutUnits)
        {
            // Example: base speed 0.5 and a lead of 3 give 1.5 units per second; y is clamped to 0
            // to 2.4.
            _flagPosition.Set(0, Mathf.Clamp(_flagPosition.y + Time.deltaTime * _speedPerUnitUp *
                (doMoveWithoutUnits ? 1 : _unitsPrevailDelta), 0, TOP_FLAG_POINT_Y), 0);
            _flagObject.transform.localPosition = _flagPosition;
            SetFlagProgress();
        }

        private void MoveFlagDown(bool doMoveWithoutUnits)
        {
            _flagPosition.Set(0, Mathf.Clamp(_flagPosition.y - Time.deltaTime * _speedPerUnitDown *
                (doMoveWithoutUnits ? 1 : _unitsPrevailDelta), 0, TOP_FLAG_POINT_Y), 0);
            _flagObject.transform.localPosition = _flagPosition;
            SetFlagProgress();
        }

        private void SetFlagProgress()
        {
            // Example: a mesh at y 1.2 gives 1.2 / 2.4 = 0.5.
            FlagProgress = Mathf.Clamp(_flagObject.localPosition.y / TOP_FLAG_POINT_Y, 0, 1);
        }

        private void SetTemporaryFlagOwner(int index)
        {
            _temporaryOwnerId = index;
            // TeamDatas is indexed by team id, so it needs an entry at each id used as an owner.
            _flagRenderer.material = TeamsData.CurrentTeamsData.TeamDatas[index].TeamFlagMaterial;
            TemporaryOwnerChanged?.Invoke(this);
        }

        private void SetTotalFlagOwner(int index)
        {
            _teamOwnerId = index;
            OwnerChanged?.Invoke(this);
        }

        private void CountPrevailUnits()
        {
            // Sorted from most to fewest units, so entry 0 is the leader.
            _sortedTeams = _teamsCount.OrderBy(x => x.Value).Reverse().ToList();

            // Example: team 1 has 3 units, team 2 has 1 and the rest 0, giving 3 - 1 = 2 with team
            // 1 leading; 2 against 2 gives 0.
            _unitsPrevailDelta = _sortedTeams[0].Value;

            for (int i = 1; i < _sortedTeams.Count; i++)
            {
                _unitsPrevailDelta -= _sortedTeams[i].Value;
            }

            // Fewer than all the others together is no lead, so the flag stays where it is.
            _unitsPrevailDelta = Mathf.Max(_unitsPrevailDelta, 0);

            if (_unitsPrevailDelta > 0)
            {
                _teamPrevailId = _sortedTeams[0].Key;
            }
        }


        private void ControlFlag()
        {
            // Main bases keep their owner and height.
            if (IsMainBase) return;

            if (_units.Count == 0)
            {
                // With nobody inside, the flag drifts at base speed: down while a capture by
                // another team is unfinished, otherwise back up; at the bottom it stays, as
                // ownership only changes with units present.
                if (_temporaryOwnerId != TeamId)
                {
                    MoveFlagDown(true);
                }
                else if (_flagPosition.y < TOP_FLAG_POINT_Y)
                {
                    MoveFlagUp(true);
                }
            }
            else
            {
                // Lower first; the colour changes only once the flag reaches the bottom.
                if (_temporaryOwnerId != _teamPrevailId)
                {
                    if (_flagObject.localPosition.y <= 0)
                    {
                        SetTemporaryFlagOwner(_teamPrevailId);
                    }
                    else
                    {
                        MoveFlagDown(false); 
                    }
                }
                else if (_flagObject.localPosition.y < TOP_FLAG_POINT_Y)
                {
                    MoveFlagUp(false);
                }
                else if (_teamOwnerId != _temporaryOwnerId)
                {
                    // Ownership passes only when the flag is fully up, after which no branch acts
                    // until the counts change.
                    SetTotalFlagOwner(_temporaryOwnerId);
                }
            }
        }
        #endregion
    }
}
