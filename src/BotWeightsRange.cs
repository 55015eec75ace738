/*
 * Describes one slice of the weight line mapped to a bot or turret index. The lower bound is
 * inclusive, and the upper bound is inclusive only when flagged.
 */
using UnityEngine;

namespace Solrovik
{
    public struct BotWeightsRange
    {
        public BotTypes BotType
        {
            // Index 0 maps to enum value 1; the spawner subtracts 1 to get back to the prefab
            // index.
            get => (BotTypes)(BotIndex + 1);
        }
        public int BotIndex
        {
            get => _botIndex;
        }
        public int MinWeight
        {
            get => _minWeight;
        }
        public int MaxWeight
        {
            get => _maxWeight;
        }
        public bool IsMaxIncluded
        {
            get => _isMaxIncluded;
        }  

        private readonly int _botIndex;
        private readonly int _minWeight;
        private readonly int _maxWeight;
        private readonly bool _isMaxIncluded; 

        public BotWeightsRange(int botIndex, int minWeight, int maxWeight, bool isMaxIncluded = false)
        {
            _botIndex = botIndex;
            _minWeight = minWeight;
            _maxWeight = maxWeight;
            _isMaxIncluded = isMaxIncluded;
        }

        /// <summary>
        /// With MinWeight 40 and MaxWeight 70, both 40 and 69 match, while 70 matches only if
        /// IsMaxIncluded.
        /// </summary>
        public bool IsWeightInRange(int weight)
        {
            if (weight >= MinWeight)
            {
                if (IsMaxIncluded)
                {
                    return weight <= MaxWeight;
                }
                else
                {
                    return weight < MaxWeight;
                }
            }

            return false;
        }
    }
}
