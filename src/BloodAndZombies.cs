/*
 * Holds shared game state: a cached reference to the object tagged "Player", found on first use,
 * and the current difficulty settings.
 */
using UnityEngine;

namespace Solrovik {
    public static class BloodAndZombies
    {
        private static GameObject _Player;
        public static GameObject Player
        {
            get
            {
                // The tag search runs again whenever the cached object is null or destroyed.
                if (_Player == null)
                    _Player = GameObject.FindGameObjectWithTag("Player");
                return _Player;
            }
        }

        public static DifficultyData Difficulty;
    }
}
