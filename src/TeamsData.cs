/*
 * Holds the per-team visuals (colours, sprites, flag, suit, gun and commander materials, turret
 * and bot materials) and the turret, bot and commander prefabs, reached through a lazily loaded
 * shared asset.
 */
using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// One team's look; Flag indexes TeamDatas by team id, so entry order must follow team ids.
    /// </summary>
    [Serializable]
    public struct TeamData
    {
        [SerializeField] private int _teamIndex;
        [SerializeField] private Color _teamColor;
        [SerializeField] private Color _botThoughtsColor;
        [SerializeField] private Sprite _pointsLineBackground;
        [SerializeField] private Sprite _pointsLineIcon;
        [SerializeField] private Material _teamFlagMaterial;
        [SerializeField] private Material _suitMaterial;
        [SerializeField] private Material _gunMaterial;
        [SerializeField] private Material _commanderMaterial;
        [SerializeField] private Material[] _turretMaterials;
        [SerializeField] private Material[] _botMaterials;

        public int TeamIndex => _teamIndex;
        public Color TeamColor => _teamColor;
        public Color BotThoughtsColor => _botThoughtsColor;
        public Sprite PointsLineBackground => _pointsLineBackground;
        public Sprite PointsLineIcon => _pointsLineIcon;
        public Material TeamFlagMaterial => _teamFlagMaterial;
        public Material SuitMaterial => _suitMaterial;
        public Material GunMaterial => _gunMaterial;
        public Material CommanderMaterial => _commanderMaterial;
        public Material[] TurretMaterial => _turretMaterials;
        public Material[] BotMaterials => _botMaterials;
    }

    [CreateAssetMenu(fileName = "TeamsData", menuName = "Create Teams Data")]
    public sealed class TeamsData : ScriptableObject
    {
        private static TeamsData _teamsData = default;

        [SerializeField] private TeamData[] _teamDatas = default;
        [SerializeField] private BuildingState[] _turretPrefabs = default;
        [SerializeField] private BotController[] _botPrefabs = default;
        [SerializeField] private CommanderController[] _commanderPrefabs = default;

        public static TeamsData CurrentTeamsData
        {
            get
            {
                // Loads the asset named TeamsData from a Resources folder on first use and reuses
                // it; a destroyed asset compares equal to null, so it is loaded again.
                if (_teamsData == null)
                {
                    _teamsData = Resources.Load<TeamsData>(nameof(TeamsData));
                }

                return _teamsData;
            }
        }

        public TeamData[] TeamDatas => _teamDatas;
        public BuildingState[] TurretPrefabs => _turretPrefabs;
        public BotController[] BotPrefabs => _botPrefabs;
        public CommanderController[] CommanderPrefabs => _commanderPrefabs;

        /// <summary>
        /// Clears the cache so the next access loads the asset again.
        /// </summary>
        public static void Dispose()
        {
            _teamsData = null;
        }
    }
}
