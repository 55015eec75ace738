using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    /// <summary>
    /// Store data for game levels UI
    /// </summary>
    [Serializable]
    public struct LevelData
    {
        /// <summary>
        /// The enum value doubles as the build index, so reordering SceneNames changes which scene
        /// a button loads.
        /// </summary>
        [SerializeField] SceneNames _sceneName;
        [SerializeField] Button _levelStartButton;

        /// <summary>
        /// Scene name
        /// </summary>
        public SceneNames SceneName => _sceneName;
        /// <summary>
        /// Level start button
        /// </summary>
        public Button LevelStartButton => _levelStartButton;
        /// <summary>
        /// Scene name
        /// </summary>
        public string LevelName => SceneName.ToString();
        /// <summary>
        /// Scene index
        /// </summary>
        public int LevelIndex => (int)SceneName;
    }
}
