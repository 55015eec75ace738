/*
 * Gives each T one static accessor. On first use it finds T among the local player's children,
 * inactive ones included, and caches it.
 */
using UnityEngine;

namespace Solrovik 
{
    public class NetPlayerSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance 
        {
            get
            {
                // The search runs again whenever the cached object is null or destroyed, since
                // Unity's == treats destroyed objects as null.
                if (_instance == null)
                    _instance = NetworkGameController.LocalPlayer.GetComponentInChildren<T>(true);
                return _instance;
            }
        }
    }
}
