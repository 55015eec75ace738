/*
 * Holds one NPC kind's starting stats, bot type and sound clips as an editor-created asset, and
 * exposes them through read-only properties. BaseNPCModel copies the stats when it is constructed,
 * so later edits to the asset do not reach models already built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Designers create one asset per NPC kind through the Npc/NpcData entry of the asset menu.
    /// </summary>
    [CreateAssetMenu(fileName = "NewNpcData", menuName = "Npc/NpcData", order = 1)]
    public class BaseNPCData : ScriptableObject
    {
        [Space, Header("Start Npc values:")]
        [SerializeField] private int _health;
        [SerializeField] private int _speed;
        [SerializeField] private int _damage;
        [SerializeField] private int _attackSpeed;
        [SerializeField] private int _attackRange;
        [SerializeField] private int _price;
        
        /// <summary>
        /// Range only clamps values typed into the Inspector; code never checks them, and _weight
        /// below has no Range at all.
        /// </summary>
        [Space, Header("Values between 1 and 4"), Range(1,4)]
        [SerializeField] private int _stupidity;
        [Range(1,4)]
        [SerializeField] private int _courage;
        [SerializeField] private int _weight;
        [SerializeField] private BotTypes _botType;

        [Space, Header("Audio Clips:")] 
        [SerializeField] private AudioClip _idle;
        [SerializeField] private AudioClip _walk;
        [SerializeField] private AudioClip _shot;
        [SerializeField] private AudioClip _getHit;
        [SerializeField] private AudioClip _death;
        [SerializeField] private AudioClip _stupidityAttack; 
        [SerializeField] private AudioClip _crazyRun;
        [SerializeField] private AudioClip _attackScream;
        [SerializeField] private AudioClip _captureFlagScream;
        public int Health => _health;
        public int Speed => _speed;
        public int Damage => _damage;
        public int AttackSpeed => _attackSpeed;
        public int AttackRange => _attackRange;
        public int Price => _price;
        public int Stupidity => _stupidity;
        public int Courage => _courage;
        public int Weight => _weight;
        public BotTypes BotType => _botType;

        /// <summary>
        /// Builds a new dictionary on every read, so cache it rather than fetch it each frame. Keys
        /// run 0 to 8 in field order (key 4 gives the death clip), and unassigned clips are stored
        /// as null values rather than left out.
        /// </summary>
        public Dictionary<int, AudioClip> AudioClipsDic
        {
            get
            {
                var dic = new Dictionary<int, AudioClip>(9);
                dic.Add(0, _idle);
                dic.Add(1, _walk);
                dic.Add(2, _shot);
                dic.Add(3, _getHit);
                dic.Add(4, _death);
                dic.Add(5, _stupidityAttack);
                dic.Add(6, _crazyRun);
                dic.Add(7, _attackScream);
                dic.Add(8, _captureFlagScream);
                return dic;
            }
        }
    }
}
