/*
 * Holds the price tiers for bot and turret purchases in one asset, loaded once through a static
 * accessor that also builds each tier's weight slices. Given an amount of money, a lookup takes
 * the first tier in array order whose price range contains it. It then draws a random bot or
 * turret from that tier's weights.
 */
using System;
using UnityEngine;

namespace Solrovik
{
    [CreateAssetMenu(fileName = "BotWeightsForPurchase", menuName = "Create Bot Weights For Purchase")]
    public sealed class BotWeightsForPurchase : ScriptableObject
    {
        public BotPurchaseWeight[] BotWeights
        {
            get => _botWeights;
        }
        public TurretPurchaseWeight[] TurretWeights
        {
            get => _turretWeights;
        }
        public static BotWeightsForPurchase CurrentBotWeightsForPurchase
        {
            get
            {
                // On first access the asset is loaded from a Resources folder under the class name
                // and initialized once; later calls return the cached instance.
                if (_botWeightsForPurchase == null)
                {
                    _botWeightsForPurchase = Resources.Load<BotWeightsForPurchase>($"{nameof(BotWeightsForPurchase)}");

                    _botWeightsForPurchase.Init();
                }

                return _botWeightsForPurchase;
            }
        }

        [SerializeField] private BotPurchaseWeight[] _botWeights;
        [SerializeField] private TurretPurchaseWeight[] _turretWeights;

        private static BotWeightsForPurchase _botWeightsForPurchase;

        /// <summary>
        /// Every tier must be initialized before GetRandomBot or GetRandomTurret, because drawing
        /// reads the slices built here.
        /// </summary>
        public void Init()
        {
            foreach (BotPurchaseWeight botWeight in BotWeights)
            {
                botWeight.Init();
            }

            foreach (TurretPurchaseWeight turretWeight in TurretWeights)
            {
                turretWeight.Init();
            }
        }

        /// <summary>
        /// Tiers are checked in array order, so with overlapping price ranges the earlier tier
        /// wins; money outside every range throws.
        /// </summary>
        public BotWeightsRange GetRandomBot(int money)
        {
            foreach (BotPurchaseWeight botWeight in BotWeights)
            {
                if (botWeight.IsMoneyInRange(money))
                {
                    return botWeight.GetRandomBotForCurrentMoney();
                }
            }

            throw new Exception($"Could not find sutable bot for money: {money}");
        }

        public BotWeightsRange GetRandomTurret(int money)
        {
            foreach (TurretPurchaseWeight turretWeight in TurretWeights)
            {
                if (turretWeight.IsMoneyInRange(money))
                {
                    return turretWeight.GetRandomBotForCurrentMoney();
                }
            }

            throw new Exception($"Could not find sutable turret for money: {money}");
        }

        /// <summary>
        /// Only the first tier's minimal price is tested, so this relies on the tiers being ordered
        /// from cheapest up.
        /// </summary>
        public bool CanAffordSomeBot(int money)
        {
            if (BotWeights.Length == 0 || BotWeights[0].MinimalPrice > money)
            {
                return false;
            }

            return true;
        }

        public bool CanAfforSomeTurret(int money)
        {
            if (TurretWeights.Length == 0 || TurretWeights[1].MinimalPrice > money)
            {
                return false;
            }

            return true;
        }

        public bool CanAffordTwoTurrets(int money)
        {
            if (TurretWeights.Length == 0 || TurretWeights[1].MinimalPrice * 2 > money)
            {
                return false;
            }

            return true;
        }
    }
}
