/*
 * Places a light point and an optional particle effect midway between two ends each time the
 * object is enabled. On wake, the effect is moved under this object's parent. On enable, it is
 * placed at the midpoint, turned so its up axis runs from start to end, stretched on Y to half the
 * span and played. Disabling stops it.
 */
using UnityEngine;

namespace Solrovik
{
    public class LightningController : MonoBehaviour
    {
        [Header("Light Settings")] 
        public Transform lightPoint;
        [Space(5)]
        public Transform lightningStart;
        public Transform lightningEnd;
        
        [Header("Electricity Effect Settings")]
        public ParticleSystem electricityEffect;

        private void Awake()
        {
            if (electricityEffect != null)
            {
                electricityEffect.transform.SetParent(transform.parent);
            }
        }

        private void OnEnable()
        {
            Vector3 betweenPoints = lightningEnd.position - lightningStart.position;
            // This is the plain midpoint, e.g. ends 10 apart put the point 5 from the start.
            lightPoint.position = lightningStart.position + betweenPoints.normalized * (betweenPoints.magnitude / 2);
            
            if (electricityEffect != null)
            {
                electricityEffect.transform.position = lightPoint.position;
                // The up axis along the span makes the Y scale below stretch the effect between
                // the ends.
                electricityEffect.transform.up = betweenPoints;
                electricityEffect.transform.localScale = new Vector3(electricityEffect.transform.localScale.x, betweenPoints.magnitude / 2, electricityEffect.transform.localScale.z);
                electricityEffect.Play();
            }
        }

        private void OnDisable()
        {
            if (electricityEffect != null)
            {
                electricityEffect.Stop();
            }
        }
    }
}
