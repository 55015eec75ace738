/*
 * Draws a blood overlay on the camera image by blitting through a material whose _fade value sets
 * its strength. A hit calls UpdateBloodMaterial with isTakingDamage true, which restarts the
 * delay. Update then waits timerToFade seconds and lowers _fade by fadeSpeed per second.
 */
using UnityEngine;

namespace Solrovik
{
    public class BloodScreen : NetPlayerSingleton<BloodScreen>
    {
        [Header("Materials")] public Material bloodMaterial;
        public float fadeSpeed = 8;
        public float timerToFade = 1f;
        
        private float _timer;
        private bool _isFading;

        private void Awake()
        {
            // _timer keeps the Inspector delay so that timerToFade can count down and be restored.
            _timer = timerToFade;
            UpdateBloodMaterial(0);
        }

        private void Update()
        {
            if (_isFading)
            {
                timerToFade -= Time.deltaTime;
                if (timerToFade <= 0)
                {
                    // With fadeSpeed 8 at 60 fps, _fade drops by about 0.13 per frame, so a value
                    // of 1 clears in about 8 frames.
                    float currentValue = bloodMaterial.GetFloat("_fade") - fadeSpeed * Time.deltaTime;
                    UpdateBloodMaterial(currentValue);
                    if (currentValue <= 0)
                    {
                        timerToFade = _timer;
                    }
                }
            }
        }

        //this function is an Unity Message
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, bloodMaterial);
        }

        public void UpdateBloodMaterial(float value, bool isTakingDamage = false)
        {
            if (isTakingDamage)
            {
                _isFading = false;
                this.timerToFade = _timer;
            }
            
            bloodMaterial.SetFloat("_fade", value);
            _isFading = value > 0;
        }
    }
}
