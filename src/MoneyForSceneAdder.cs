using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Scriptable object for storing money amounts in each scene
    /// </summary>
    [CreateAssetMenu(fileName = "MoneyForSceneAdder", menuName = "Create MoneyForSceneAdder")]
    public sealed class MoneyForSceneAdder : ScriptableObject
    {
        /// <summary>
        /// Scenes missing from this array start with 0 money; on duplicate entries the first match
        /// wins.
        /// </summary>
        [SerializeField] SceneMoneyInfo[] _scenesMoneyData;

        /// <summary>
        /// Get money amount depends on current scene
        /// </summary>
        public int GetStartSceneMoney()
        {
            var amount = 0;

            foreach (var data in _scenesMoneyData)
            {
                // The current scene index is compared with the enum cast to int, so SceneNames
                // values must match build indices.
                if ((int)data.SceneName == Singleton<SceneLoadingManager>.Instance.GetCurrentSceneIndex())
                {
                    amount = data.SceneMoney;
                    break;
                }
            }

            return amount;
        }

        /// <summary>
        /// Store money amount and scene name
        /// </summary>
        [Serializable]
        private struct SceneMoneyInfo
        {
            [SerializeField] private SceneNames _sceneName;
            [SerializeField] private int _sceneMoney;

            public SceneNames SceneName => _sceneName;
            public int SceneMoney => _sceneMoney;
        }
    }
}
