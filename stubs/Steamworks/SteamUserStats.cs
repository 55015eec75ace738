// Stand-in for Steamworks.NET's SteamUserStats: the Steam client's achievements, kept in memory by name.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> _achieved = new HashSet<string>();

        static SteamUserStats()
        {
            Engine.Resetting += Reset;
        }

        /// <summary>The achievements now set, for the host and the tests.</summary>
        public static IReadOnlyCollection<string> Achieved => _achieved;

        /// <summary>How many times the game stored its stats.</summary>
        public static int StoreCount { get; private set; }

        /// <summary>Whether the current stats were asked for (and, here, at once received).</summary>
        public static bool StatsReceived { get; private set; }

        public static bool RequestCurrentStats()
        {
            StatsReceived = true;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = name != null && _achieved.Contains(name);
            return name != null;
        }

        public static bool SetAchievement(string name)
        {
            if (name == null)
                return false;
            // The Steam client's notice of an achievement unlocked.
            if (_achieved.Add(name))
                Debug.Log($"Achievement unlocked: {name}");
            return true;
        }

        public static bool ClearAchievement(string name)
        {
            if (name == null)
                return false;
            _achieved.Remove(name);
            return true;
        }

        public static bool StoreStats()
        {
            StoreCount++;
            return true;
        }

        internal static void Reset()
        {
            _achieved.Clear();
            StoreCount = 0;
            StatsReceived = false;
        }
    }
}
