/*
 * Makes a light switch off and on at random intervals, with a short flicker before each
 * switch-off. While the light is lit, Update starts a coroutine that waits a random on time,
 * flashes a few times and turns it off. While it is dark, Update starts one that waits a random
 * off time and turns it back on. Two flags mark which wait is running, so each coroutine starts
 * only once.
 */
using UnityEngine;
using System.Collections;

namespace Solrovik
{
    public class LightControl : MonoBehaviour
    {
        [SerializeField]
        private Light _light;
        [SerializeField]
        private float _minLightEnable;
        [SerializeField]
        private float _maxLightEnable;
        [Space(10), SerializeField]
        private int _minFlashLightCount = 2;
        [SerializeField]
        private int _maxFlashLightCount = 4;
        [SerializeField]
        private float _FlashLightDelay = 0.07f;
        [Space(10), SerializeField]
        private float _minLightDisable;
        [SerializeField]
        private float _maxLightDisable;
        
        private bool _enabled;
        private bool _disabled;

        public Light Light => _light;

        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            UpdateLightState();
        }

        private void OnDisable()
        {
            // Disabling stops the coroutines, so the next enable starts them again.
            _enabled = false;
            _disabled = false;
        }

        private void Init()
        {
            if (!_light && !TryGetComponent(out _light))
            {
                Debug.LogError("Light not found!");
            }
        }

        private void UpdateLightState()
        {
            if(_light)
            {
                // The flags keep Update from starting a second coroutine while one is already
                // waiting, and the off delay from starting between the flashes.
                if (_light.enabled && !_disabled)
                    StartCoroutine(StopLightByDelay());

                if (!_light.enabled && !_enabled && !_disabled)
                    StartCoroutine(StartLightByDelay());
            }
        }

        private IEnumerator StopLightByDelay()
        {
            _disabled = true;
            // The float Range includes its max, so adding 1 stretches the range by a second, e.g.
            // 2 and 5 give 2 to 6 seconds.
            float delay = Random.Range(_minLightEnable, _maxLightEnable + 1);
            yield return new WaitForSeconds(delay);
            // The int Range excludes its max and is redrawn at each check, so the count is not
            // fixed in advance, e.g. 2 and 4 draw 2 or 3.
            for (int i = 0; i < Random.Range(_minFlashLightCount, _maxFlashLightCount); i++)
            {
                StartCoroutine(FlashingLight(false));
                // The wait outlasts each flash by 0.07 s, leaving that much darkness before the
                // next flash.
                yield return new WaitForSeconds(_FlashLightDelay + 0.07f);
            }
            _light.enabled = false;
            _disabled = false;

            
        }

        private IEnumerator FlashingLight(bool endState)
        {
            // Called with false, this lights the lamp for the flash delay and then turns it off.
            _light.enabled = !endState;
            yield return new WaitForSeconds(_FlashLightDelay);
            _light.enabled = endState;
        }

        private IEnumerator StartLightByDelay()
        {
            _enabled = true;
            float delay = Random.Range(_minLightDisable, 
                            _maxLightDisable + 1);
            yield return new WaitForSeconds(delay);
            _light.enabled = true;
            _enabled = false;
        }
    }
}
