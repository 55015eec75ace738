/*
 * Drives a light's intensity from animation curves and picks a random curve each period. The curve
 * is sampled at the timer's share of the period, e.g. 0.5 s into a 1 s period samples at 0.5.
 */
using UnityEngine;

namespace Solrovik
{
    public class LightBlinkingController : MonoBehaviour
    {
        public Light controlingLight;
        public AnimationCurve[] curves = new AnimationCurve[0];
        public float blinkingSpeed = 1f;
        private AnimationCurve _currentCurve;

        private float _y;
        private float _timer;

        private void Awake()
        {
            // Throws if no curves are assigned.
            _currentCurve = curves[Random.Range(0, curves.Length)];
        }

        private void Update()
        {
            _timer += Time.deltaTime;

            if (_timer > blinkingSpeed)
            {
                _timer = 0;

                _currentCurve = curves[Random.Range(0, curves.Length)];
            }

            _y = _currentCurve.Evaluate(_timer / blinkingSpeed);

            controlingLight.intensity = _y;
        }
    }
}
