/*
 * Scales a UI element up toward maxScale while the pointer is over it, and back to unit scale when
 * it leaves, invoking OnHighlighitingEvent on each enter. Each pointer event stops the running
 * scaling coroutine and starts a new one aimed at the new target, so only one animation drives the
 * scale at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Solrovik
{
    public class HighlighitController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Vector3 maxScale = Vector3.one;
        public float adaptationSpeed = 1f;
        public UnityEvent OnHighlighitingEvent = new UnityEvent();

        private IEnumerator _iScaling;
        private RectTransform _rectTransform;
        
        private void Awake() =>
            Initialize();

        private void Initialize() 
        {
            _rectTransform = transform as RectTransform;
            
            // Creates an iterator without starting it, so the first StopCoroutine call gets a
            // non-null value.
            _iScaling = IScaling(maxScale);
        }

        /// <summary>
        /// Re-enabling snaps back to unit scale, because an animation cut short by disabling is not
        /// resumed.
        /// </summary>
        private void OnEnable() =>
            _rectTransform.localScale = Vector3.one;

        public void OnPointerEnter(PointerEventData eventData)
        {
            StopCoroutine(_iScaling);

            _iScaling = IScaling(maxScale);
            StartCoroutine(_iScaling);
            
            OnHighlighitingEvent.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StopCoroutine(_iScaling);

            _iScaling = IScaling(Vector3.one);
            StartCoroutine(_iScaling);
        }

        IEnumerator IScaling(Vector3 newScale)
        {
            while ((_rectTransform.localScale - newScale).magnitude > 0.01f)
            {
                yield return new WaitForEndOfFrame();
                // Lerp by adaptationSpeed * deltaTime moves a fixed share of the remaining gap
                // each frame, so the motion eases out. For example, at speed 1 and 60 fps it
                // closes about 1/60 of the gap per frame. The loop stops within 0.01 of the target
                // without snapping onto it.
                _rectTransform.localScale = Vector3.Lerp(_rectTransform.localScale, newScale, adaptationSpeed * Time.deltaTime);
            }
        }
    }
}
