/*
 * Restarts a particle system after a random whole-second pause each time it stops playing. Awake
 * stops the system. Update then starts a delay coroutine whenever the system is idle and none is
 * pending, and the coroutine waits and plays it.
 */
using UnityEngine;
using System.Collections;

namespace Solrovik
{
    public class ParticleControl : MonoBehaviour
    {
        [SerializeField]
        protected ParticleSystem particleSystem;
        [SerializeField]
        protected int minDelay;
        [SerializeField]
        protected int maxDelay;

        bool _coroutineStarted;
        
        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            UpdateParticleState();
        }

        private void OnDisable()
        {
            // Disabling stops the delay coroutine, so the next enable starts it again.
            _coroutineStarted = false;
        }

        private void Init()
        {
            if (!particleSystem) 
            {
                Debug.LogError("Particle System not found!");
                return;
            }
            particleSystem.Stop();
        }

        private void UpdateParticleState()
        {
            if (particleSystem && particleSystem.isPlaying == false && _coroutineStarted == false) 
            {
                StartCoroutine(StartParticleDelay());
            }
        }

        private IEnumerator StartParticleDelay()
        {
            _coroutineStarted = true;
            // The int Range excludes its max, so adding 1 makes maxDelay reachable, e.g. 2 and 4
            // give 2, 3 or 4 seconds.
            int value = Random.Range(minDelay, maxDelay + 1);
            yield return new WaitForSeconds(value);
            particleSystem.Play();
            _coroutineStarted = false;
        }
    }
}
