/*
 * Kicks one crosshair piece outward when Move is called and eases it back to where it sat at
 * Awake. Move translates along _direction, converted through the RectTransform, by moveSize per
 * step. LateUpdate then pulls the anchored position back toward the origin at stabilizingSpeed
 * units per second.
 */
using UnityEngine;

namespace Solrovik
{
    public class CrosshairPart : MonoBehaviour
    {
        [SerializeField] private Vector2 _direction = new Vector2(1f, 0f);
        [SerializeField] private Vector2 _maxOffset = new Vector2(0f, 0f);
        [Min(0.1f)] public float moveSize = 4f;
        [Min(0.1f)] public float stabilizingSpeed = 12f;

        public RectTransform rectTransform { get; private set; }
        private Vector2 _originPosition = Vector2.zero;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            _originPosition = rectTransform.anchoredPosition;
        }

        private void LateUpdate()
        {
            if (rectTransform.anchoredPosition != _originPosition)
            {
                float stabSpeed = stabilizingSpeed * Time.deltaTime;
                // MoveTowards never overshoots: at speed 12 and a 0.016 s frame the piece moves at
                // most 0.192 units that frame, then lands exactly on the origin.
                rectTransform.anchoredPosition = Vector2.MoveTowards(rectTransform.anchoredPosition, _originPosition, stabSpeed);
            }
        }

        public void Move()
        {
            // An axis steps only while the absolute anchored position on it is below the absolute
            // limit; a zero limit skips that axis, and with both limits non-zero and in range one
            // call runs both translations.
            if (_maxOffset.x != 0 && Mathf.Abs(rectTransform.anchoredPosition.x) < Mathf.Abs(_maxOffset.x))
            {
                Vector3 direction = rectTransform.TransformDirection(_direction);
                rectTransform.Translate(direction * moveSize);
            }
            if (_maxOffset.y != 0 && Mathf.Abs(rectTransform.anchoredPosition.y) < Mathf.Abs(_maxOffset.y))
            {
                Vector3 direction = rectTransform.TransformDirection(_direction);
                rectTransform.Translate(direction * moveSize);
            }
        }
    }
}
