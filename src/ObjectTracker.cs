/*
 * Tags an object with its minimap category. On Start, it creates a marker from the prefab under
 * the minimap surface and points the marker at this transform. The local player's own object gets
 * no marker. The marker is destroyed together with this object.
 */
using DG.Tweening;
using UnityEngine;

namespace Solrovik
{
    public sealed class ObjectTracker : MonoBehaviour
    {
        [SerializeField] private TrackableObjects _objectType;    
        [SerializeField] private MarkerDisplayer _markerPrefab;                             //Префаб маркера

        private MarkerDisplayer _marker;
        private Tween _addMarkerTween;

        public TrackableObjects ObjectType => _objectType;

        private void Start() =>
            AddMarkerToMiniMap();

        private void OnDestroy()
        {
            if(_marker != null)
            {
                _addMarkerTween.Kill();
                Destroy(_marker.gameObject);
            }
        }

        private void AddMarkerToMiniMap()
        {
            //Если локальный игрок - не добавляем маркер 
            if(gameObject.GetInstanceID() == NetworkGameController.LocalPlayer.GetInstanceID())
                return;
            
            // Replaces any earlier marker, so a repeated call never leaves two.
            if (_marker != null)
                Destroy(_marker.gameObject);
            
            _marker = Instantiate(_markerPrefab, HUDController.Instance.MiniMap.Map.transform);
            // The Entity setter also caches this ObjectTracker on the marker, which is where the
            // marker reads the object type.
            _marker.Entity = transform;
        }
    }
}
