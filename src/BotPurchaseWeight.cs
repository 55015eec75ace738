/*
 * Turns seven bot weights, each set in the inspector from 0 to 100, into consecutive slices of one
 * weight line, one slice per bot index in declared order. The base class samples these slices to
 * pick a bot, so Init must run before any draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    [Serializable]
    public sealed class BotPurchaseWeight : PurchaseWeight
    {
        [Range(0, 100)] [SerializeField] private int _botT1;
        [Range(0, 100)] [SerializeField] private int _botT2;
        [Range(0, 100)] [SerializeField] private int _droidT2;
        [Range(0, 100)] [SerializeField] private int _juggernaut;
        [Range(0, 100)] [SerializeField] private int _droidR500;
        [Range(0, 100)] [SerializeField] private int _droidR800;
        [Range(0, 100)] [SerializeField] private int _droidR2000;

        public int BotT1
        {
            get => _botT1;
        }
        public int BotT2
        {
            get => _botT2;
        }
        public int DroidT2
        {
            get => _droidT2;
        }
        public int Juggernaut
        {
            get => _juggernaut;
        }
        public int DroidR500
        {
            get => _droidR500;
        }
        public int DroidR800
        {
            get => _droidR800;
        }
        public int Droid2000
        {
            get => _droidR2000;
        }

        public override void Init()
        {
            // Position in this array fixes the bot index: position 0 becomes BotIndex 0, whose
            // BotType is the enum value 1.
            int[] indexesRelatedToBotRanges = new int[7]
            {
               BotT1, BotT2, DroidT2, Juggernaut, DroidR500, DroidR800, Droid2000
            };

            _botWeightRanges = new List<BotWeightsRange>();

            int lastBottomWeight = 0;

            for (int i = 0; i < indexesRelatedToBotRanges.Length; i++)
            {
                // Weights 40, 30, 10, 10, 5, 5, 0 give [0,40), [40,70), [70,80), [80,90), [90,95),
                // [95,100) and [100,100]. A zero weight yields a slice that no draw can hit.
                _botWeightRanges.Add(new BotWeightsRange(i, lastBottomWeight, (lastBottomWeight + indexesRelatedToBotRanges[i]), i == indexesRelatedToBotRanges.Length - 1));
                lastBottomWeight = lastBottomWeight + indexesRelatedToBotRanges[i];
            }
        }
    }
}
