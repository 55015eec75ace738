/*
 * Base for a price tier: a money range plus weight slices built by the subclass's Init, from which
 * a random draw selects a bot or turret index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    [Serializable]
    public abstract class PurchaseWeight
    {
        private const int MIN_WEIGHT = 0;
        private const int MAX_WEIGHT = 100;

        [SerializeField] private int _minimalPrice;
        [SerializeField] private int _maximalPrice;
        protected List<BotWeightsRange> _botWeightRanges;

        public int MinimalPrice
        {
            get => _minimalPrice;
        }
        public int MaximalPrice
        {
            get => _maximalPrice;
        }

        public abstract void Init();

        /// <summary>
        /// Both price bounds are inclusive: with a range of 100 to 200, both 100 and 200 match.
        /// </summary>
        public bool IsMoneyInRange(int money)
        {
            if (money >= _minimalPrice && money <= _maximalPrice)
            {
                return true;
            }

            return false;
        }

        public BotWeightsRange GetRandomBotForCurrentMoney()
        {
            // The integer overload excludes the upper bound, so draws run from 0 to 99. If the
            // slices cover less than that, some draws reach the throw below.
            int randomWeight = UnityEngine.Random.Range(MIN_WEIGHT, MAX_WEIGHT);

            foreach (BotWeightsRange botWeightRange in _botWeightRanges)
            {
                if (botWeightRange.IsWeightInRange(randomWeight))
                {
                    return botWeightRange;
                }
            }

            throw new Exception($"Could not find sutable bot or turret for weight: {randomWeight}");
        }
    }
}
