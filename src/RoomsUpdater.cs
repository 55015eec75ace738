/*
 * Rebuilds the lobby room list each time the scene's NetworkLobbyContoller reports an update. Old
 * rows are destroyed, then one row per RoomInfo is made from a prefab and filled from the room's
 * name, player counts and custom properties. Clicking a row raises RoomRowClicked with that row's
 * position in the list just received. The lobby controller is looked up in Awake, so it must exist
 * by then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;

namespace Solrovik
{
    public sealed class RoomsUpdater : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _roomsContent;
        [SerializeField]
        private GameObject _roomRowPrefab;

        private NetworkLobbyContoller _lobbyController;

        public event System.Action<int> RoomRowClicked;

        private void Awake()
        {
            _lobbyController = FindObjectOfType<NetworkLobbyContoller>();
            SubscribeEvents();
        }

        private void OnDestroy()
        {
            UnsibscribeEvents();
        }

        private void SubscribeEvents()
        {
            _lobbyController.RoomsListUpdated += UpdateRoomsListAtScroll;
        }

        private void UnsibscribeEvents()
        {
            _lobbyController.RoomsListUpdated -= UpdateRoomsListAtScroll;
        }

        private void UpdateRoomsListAtScroll(List<RoomInfo> roomInfos)
        {
            
            // Destroy is deferred to the end of the frame, so old rows still count as children
            // while the new ones are added. The check only skips the loop when there are no rows.
            if(_roomsContent.childCount > 0)
            {
                foreach(Transform child in _roomsContent.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            
            for(int i = 0; i < roomInfos.Count; i++)
            {
                // A for loop shares one i across iterations, so each row keeps its own copy for
                // the click handler below to capture.
                var index = i;
                var roomRow = Instantiate(_roomRowPrefab, _roomsContent);
                // Texts are read by position: 0 row number, 1 name, 2 scene, 3 wave, 4 players, 5
                // region. The prefab therefore needs at least six active Text children in that
                // order.
                var roomRowTexts = roomRow.GetComponentsInChildren<Text>();
                
                roomRowTexts[0].text = i.ToString();
                roomRowTexts[1].text = roomInfos[i].Name;
                
                // The scene property is parsed as an int, so a value that is not a number throws
                // and stops the remaining rows.
                if (roomInfos[i].CustomProperties.TryGetValue(NetworkLobbyContoller.GAME_SCENE_KEY, out var scene))
                {
                    roomRowTexts[2].text = Singleton<SceneLoadingManager>.Instance.GetSceneNameByIndex(int.Parse(scene.ToString()));
                }

                if(roomInfos[i].CustomProperties.TryGetValue(NetworkLobbyContoller.PASSWORD_KEY, out var psw))
                {
                    if(psw.ToString() != string.Empty)
                    {
                        // The second Image found under the row, counting the row's own Image if it
                        // has one, is enabled for a room whose password is not empty.
                        roomRow.GetComponentsInChildren<Image>()[1].enabled = true;
                    }
                }

                if (roomInfos[i].CustomProperties.TryGetValue(NetworkLobbyContoller.GAME_WAVE_KEY, out var waveNow))
                {
                    roomRowTexts[3].text = waveNow.ToString();
                }

                // For example, 3 players in a 4-player room shows "3/4".
                roomRowTexts[4].text = $"{roomInfos[i].PlayerCount}/{roomInfos[i].MaxPlayers}";

                if (roomInfos[i].CustomProperties.TryGetValue(NetworkLobbyContoller.REGION_KEY, out var region))
                {
                    // The region property is an int id that is turned into a localized word.
                    roomRowTexts[5].text = Singleton<LocalizationManager>.Instance.GetWordByID(int.Parse(region.ToString()));
                }

                var roomButton = roomRow.GetComponent<Button>();
                roomButton.onClick.AddListener(OnRoomRowClicked);
                
                void OnRoomRowClicked() 
                {
                    RoomRowClicked?.Invoke(index);
                }
            }
        }
    }
}
