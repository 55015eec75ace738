/*
 * Paints blood decals on the ground below a hit point after a delay. Each call waits, then casts
 * rays straight down from spots scattered around the hit. It places a random prefab from the blood
 * data just above each ground hit, spins it about its facing axis and schedules its removal around
 * the clean delay.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Solrovik
{
    public class BloodPainter : Singleton<BloodPainter>
    {
        public LayerMask usingLayers;
        [Tooltip("Blood Points Number Per One Damage")]
        public int bloodPerDamage = 1;
        public float bloodFollingDistance = 100f;
        public float cleanBloodDelay = 5f;
        public float offsetFromGround = 0.1f;

        public BloodData bloodData;

        public async void PaintBlood(Vector3 hitPoint, int damage, float radius, int delaySec)
        {
            // Whole seconds become milliseconds, e.g. 2 gives a 2000 ms wait. Being async void,
            // the caller neither waits for this nor sees its errors.
            await Task.Delay(delaySec * 1000);
            int bloodPointNumber = 1;
            
            // The count is held between one and ten. Starting from one, a single decal is tried
            // per call.
            bloodPointNumber = Mathf.Clamp(bloodPointNumber, 1, 10);
            
            Ray ray = new Ray(hitPoint, -Vector3.up);

            for (int i = 0; i < bloodPointNumber; i++)
            {
                // Each origin is shifted by up to radius along world Z and X, so spots fall in a
                // square around the hit.
                ray.origin = hitPoint + Vector3.forward * Random.Range(-radius, radius) + Vector3.right * Random.Range(-radius, radius);
                // No ground within the fall distance leaves no decal.
                if (!Physics.Raycast(ray, out RaycastHit hit, bloodFollingDistance, usingLayers))
                    continue;

                GameObject bloodSpot = Instantiate(bloodData.bloodPointPrefabs
                                                     [Random.Range(0, bloodData.bloodPointPrefabs.Length)],
                                                    hit.point + offsetFromGround * Vector3.up,
                                                    Quaternion.LookRotation(-Vector3.up));

                bloodSpot.transform.Rotate(Random.Range(-90f, 90f) * Vector3.forward);

                // Lifetime is random within a second either side, e.g. 5 gives 4 to 6 seconds, so
                // spots do not vanish together.
                Destroy(bloodSpot, Random.Range(cleanBloodDelay - 1f, cleanBloodDelay + 1f));
            }
        }
    }
}
