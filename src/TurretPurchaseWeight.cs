/*
 * Builds four consecutive weight slices for turret indices 0 to 3 from inspector weights, so the
 * base class can draw a turret in proportion to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    [Serializable]
    public sealed class TurretPurchaseWeight : PurchaseWeight
    {
        [Range(0, 100)] [SerializeField] private int _first;
        [Range(0, 100)] [SerializeField] private int _second;
        [Range(0, 100)] [SerializeField] private int _third;
        [Range(0, 100)] [SerializeField] private int _fourth;

        public int First
        {
            get => _first;
        }
        public int Second
        {
            get => _second;
        }
        public int Third
        {
            get => _third;
        }
        public int Fourth
        {
            get => _fourth;
        }

        public override void Init()
        {
            // Unequal weights 10, 20, 30, 40 give [0,10), [10,30), [30,60) and [60,100]; a draw of
            // 45 then picks index 2.
            int[] indexesRelatedToTurretRanges = new int[4]
            {
                First, Second, Third, Fourth
            };

            _botWeightRanges = new List<BotWeightsRange>();

            int lastBottomWeight = 0;

            // Slice order is turret index order, e.g. 25 each gives [0,25), [25,50), [50,75),
            // [75,100], the last one holding its top.
            for (int i = 0; i < indexesRelatedToTurretRanges.Length; i++)
            {
                // Each slice starts where the previous one ended, so weights summing below 100
                // leave the top draws unmatched.
                _botWeightRanges.Add(new BotWeightsRange(i, lastBottomWeight, (lastBottomWeight + indexesRelatedToTurretRanges[i]), i == indexesRelatedToTurretRanges.Length - 1));
                lastBottomWeight = lastBottomWeight + indexesRelatedToTurretRanges[i];
            }
        }
    }
}
