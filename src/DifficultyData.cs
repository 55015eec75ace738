/*
 * Asset type, created from the editor's Create menu, that stores a difficulty's name and three
 * enemy percentage adjustments. The inspector limits each adjustment to −100 to 100, which fits
 * sbyte's range of −128 to 127.
 */
using UnityEngine;

namespace Solrovik
{
    [CreateAssetMenu(fileName = "Difficulty Data", menuName = "Create Difficulty Data", order = 0)]
    public class DifficultyData : ScriptableObject
    {
        public string   difficultyName              = "Normal";
        
        [Range(-100, 100)]
        public sbyte    percentageOfEnemiesHealth;
        [Range(-100, 100)]
        public sbyte    percentageOfEnemiesArmor;
        [Range(-100, 100)]
        public sbyte    percentageOfEnemiesDamage;
    }
}
