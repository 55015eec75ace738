/*
 * Selectable zone entry for choosing a scene. Select clears every ZoneSelection, turns on its own
 * dependent objects, marks itself selected, hands its scene name to SceneLoadingManager and shows
 * its sprite. A zone flagged as selected reselects itself whenever it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class ZoneSelection : MonoBehaviour
    {
        public string sceneName = "NewYork";
        public Sprite levelSprite = null;
        
        [Space(16)]
        [SerializeField]
        private bool _selected = false;

        [Space(16)]
        [SerializeField]
        private GameObject[] _dependentObjects = new GameObject[0];

        [Header("UI")]
        public Image levelImage;

        private void OnEnable()
        {
            if (_selected)
            {
                Select();
            }
        }

        public void Select()
        {
            RemoveSelectionFromAllZoneSelections();
            // Clearing runs first because it includes this zone; reversing the order would switch
            // these objects off again.
            SetDependentObjectsState(true);
            _selected = true;
            Singleton<SceneLoadingManager>.Instance.sceneName = sceneName;
            levelImage.sprite = levelSprite;
        }

        public void RemoveSelection()
        {
            SetDependentObjectsState(false);
            _selected = false;
        }

        private void RemoveSelectionFromAllZoneSelections()
        {
            // Inactive zones too, so none keeps a selection to apply again when enabled.
            foreach (ZoneSelection zoneSelection in FindObjectsOfType<ZoneSelection>(true))
            {
                zoneSelection.RemoveSelection();
            }
        }

        private void SetDependentObjectsState(bool state)
        {
            foreach (GameObject dependentObject in _dependentObjects)
            {
                dependentObject.SetActive(state);
            }
        }
    }
}
