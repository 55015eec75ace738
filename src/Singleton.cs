/*
 * Gives each T one static accessor. On first use it finds the first active loaded T and caches it,
 * and it searches again once that object is destroyed.
 */
using UnityEngine;

namespace Solrovik 
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance 
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<T>();
                return _instance;
            }
        }
    }
}
