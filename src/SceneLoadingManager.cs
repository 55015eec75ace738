/*
 * Starts scene loads either locally or through Photon, and drives a loading window with a progress
 * bar and percentage text. Every load path except LoadLevel, LoadNetworkLevel and
 * LoadLevelAsync(string) sets IsLoading. Update then reads progress from the stored AsyncOperation
 * when there is one, or from PhotonNetwork.LevelLoadingProgress while connecting to or inside a
 * room. Network status changes open the window for joining non-host clients and close it when the
 * client is back on the master server with no local load running.
 */
using System.IO;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using NetStatuses = Solrovik.NetworkMainController.NetStatuses;

namespace Solrovik
{
    public sealed class SceneLoadingManager : Singleton<SceneLoadingManager>
    {
        /// <summary>
        /// Read by LoadLevelAsyncByScriptByIndex, so set it before that call.
        /// </summary>
        public int                              sceneIndex  { get; set; }
        /// <summary>
        /// Read by LoadLevelAsyncByScriptBySceneName, so set it before that call.
        /// </summary>
        public string                           sceneName   { get; set; } = string.Empty;
        public bool                             IsLoading   { get; private set; }

        /// <summary>
        /// Null until a local async load starts, and never cleared here. Once it is set, Update
        /// keeps reading this operation instead of Photon's progress.
        /// </summary>
        public                                  AsyncOperation  async       { get; private set; } = null;

        [Header("UI")]
        public GameObject                       loadingWindow;
        public Slider                           progressBar;
        public Text                             progressText;
        
        private void                            Awake()
        {
            // Each UI reference is optional and is null-checked before use; the window starts
            // hidden.
            if (loadingWindow != null)
            {
                loadingWindow.SetActive(false);
            }
            
            if (progressBar != null)
            {
                // The 0–1 range matches both AsyncOperation.progress and LevelLoadingProgress, so
                // values are assigned without scaling.
                progressBar.minValue    = 0;
                progressBar.maxValue    = 1;
                progressBar.value       = 0;
            }

            if (progressText != null)
            {
                progressText.text = "0 %";
            }

            SubscribeEvents();
        }

        private void                            Update()
        {
            // Nothing is updated until a load method or the network status handler sets IsLoading.
            if (IsLoading)
            {
                if (async != null)
                {
                    var current = async.progress;

                    if (progressBar != null)
                    {
                        progressBar.value = current;
                    }
            
                    if (progressText != null)
                    {
                        // The cast truncates: progress 0.456 shows "45 %". Unity holds progress at
                        // 0.9 until the scene activates, so the text tops out near 90 % while
                        // loading.
                        progressText.text = string.Format("{0:F0} %", (int)(current * 100));
                    } 
                }
                else if (NetworkMainController.IsConnectingToRoom || NetworkMainController.IsConnectedToRoom)
                {
                    // Once Photon's progress reaches 1, the last values shown are left in place.
                    if (PhotonNetwork.LevelLoadingProgress < 1)
                    {
                        progressText.text = string.Format("{0:F0} %", (int)(PhotonNetwork.LevelLoadingProgress * 100));
                        progressBar.value = PhotonNetwork.LevelLoadingProgress;
                    }
                }
            }
        }

        private void                            OnDestroy()
        {
            UnSubscribeEvents();
        }

        public int                              GetCurrentSceneIndex()
        {
            // Unity reports −1 for a scene that is not in the build settings.
            return SceneManager.GetActiveScene().buildIndex;
        }
        
        public string                           GetSceneNameByIndex(int sceneIndex)
        {
            // For a path such as "Assets/Scenes/Arena.unity", this returns "Arena".
            var scenePath = SceneUtility.GetScenePathByBuildIndex(sceneIndex);

            return Path.GetFileNameWithoutExtension(scenePath);
        }

        public string                           GetSceneNameByEnumName(SceneNames sceneName)
        {
            // The enum's numeric value is used as the build index, so SceneNames must follow the
            // build settings order.
            return GetSceneNameByIndex((int)sceneName);
        }
            
    
        /// <summary>
        /// Загружает уровень синхронно (в той же корутине), только через сеть.
        /// Вы должны отключиться от фотона, если хотите загрузить без Сети (<see cref="SceneLoadingManager.LoadLevel(int)"/>)
        /// </summary>
        /// <param name="sceneIndex">Индекс сцены</param>
        public void                             LoadNetworkLevel(int sceneIndex)
        {
            // Leaves IsLoading and the window untouched, so no progress is shown for this load.
            PhotonNetwork.LoadLevel(sceneIndex);
        }

        public void                             LoadNetworkLevel(SceneNames sceneName)
        {
            LoadNetworkLevel((int)sceneName);
        }
        
        /// <summary>
        /// Загружает уровень через сеть и показывает окно загрузки.
        /// Вы должны отключиться от фотона, если хотите загрузить без Сети (<see cref="SceneLoadingManager.LoadLevelAsync(int)"/>)
        /// </summary>
        /// <param name="sceneIndex">Индекс сцены</param>
        public void                             LoadNetworkLevelAsync(int sceneIndex)
        {
            // IsLoading with async still null sends Update to the Photon progress branch while
            // connecting to or inside a room.
            IsLoading = true;

            if (loadingWindow != null)
            {
                loadingWindow.SetActive(true);
            }

            PhotonNetwork.LoadLevel(sceneIndex);
        }
        
        public void                             LoadNetworkLevelAsync(SceneNames sceneName)
        {
            LoadNetworkLevelAsync((int)sceneName);
        }
        
        /// <summary>
        /// Загружает уровень синхронно (в той же корутине)
        /// </summary>
        /// <param name="sceneIndex">Индекс сцены</param>
        public void                             LoadLevel(int sceneIndex)
        {
            SceneManager.LoadScene(sceneIndex);
        }
        
        public void                             LoadLevel(SceneNames sceneName)
        {
            LoadLevel((int)sceneName);
        }
        
        /// <summary>
        /// Загружает уровень асинхронно. Так же надо подписываться на коллбеки
        /// </summary>
        /// <param name="sceneIndex">Индекс сцены</param>
        public void                             LoadLevelAsync(int sceneIndex)
        {
            IsLoading = true;
            // Storing the operation makes Update read its progress every frame.
            async = SceneManager.LoadSceneAsync(sceneIndex);

            if (loadingWindow != null)
            {
                loadingWindow.SetActive(true);
            }
        }
        
        public void                             LoadLevelAsync(SceneNames sceneName)
        {
            LoadLevelAsync((int)sceneName);
        }

        public void                             LoadLevelAsync(string sceneName)
        {
            // Stores the operation and shows the window but leaves IsLoading as it was, so Update
            // reports progress only if IsLoading is already true.
            async = SceneManager.LoadSceneAsync(sceneName);
            
            if (loadingWindow != null)
            {
                loadingWindow.SetActive(true);
            }
        }
        
        /// <summary>
        /// Загружает уровень асинхронно. Так же надо подписываться на коллбеки
        /// Используйте это, при присвоении индекса сцены скриптом
        /// </summary>
        public void                             LoadLevelAsyncByScriptByIndex()
        {
            IsLoading = true;
            // Uses the sceneIndex property; if no script has set it, its default of 0 loads build
            // index 0.
            async = SceneManager.LoadSceneAsync(sceneIndex);

            if (loadingWindow != null)
            {
                loadingWindow.SetActive(true);
            }
        }
        
        /// <summary>
        /// Загружает уровень асинхронно. Так же надо подписываться на коллбеки
        /// Используйте это, при присвоении имени сцены скриптом
        /// </summary>
        public void                             LoadLevelAsyncByScriptBySceneName()
        {
            IsLoading = true;
            // Uses the sceneName property, which a script assigns beforehand.
            async = SceneManager.LoadSceneAsync(sceneName);

            if (loadingWindow != null)
            {
                loadingWindow.SetActive(true);
            }
        }

        // Helper..
        
        private void                            SubscribeEvents()
        {
            // Paired with the removal in OnDestroy, so a destroyed manager stops receiving status
            // changes.
            NetworkMainController.NetStatusChanged += OnNetStatusChanged;
        }

        private void                            UnSubscribeEvents()
        {
            NetworkMainController.NetStatusChanged -= OnNetStatusChanged;
        }

        /// <summary>
        /// Only non-host clients show the loading window while joining a room, because the host
        /// starts the load itself. A refused create or join, back on the master server, hides it.
        /// </summary>
        private void                            OnNetStatusChanged(NetStatuses currentStatus)
        {
            if (currentStatus == NetStatuses.ConnectingToRoom)
            {
                if (!NetworkMainController.IsHost)
                {
                    if (loadingWindow != null)
                    {
                        loadingWindow.SetActive(true);
                    }

                    // Sets IsLoading without an AsyncOperation, so Update shows Photon's level
                    // progress.
                    IsLoading = true;
                }
            }
            else if (currentStatus == NetStatuses.ConnectedToMaster && IsLoading && async == null)
            {
                // The async == null condition limits this reset to network-started loads; a
                // running local async load keeps its window open.
                if (loadingWindow != null)
                {
                    loadingWindow.SetActive(false);
                }

                IsLoading = false;
            }
        }
    }
}
