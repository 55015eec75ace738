/*
 * Draws a laser line from this object to a target point. It can also stretch a pivot along z to
 * match the distance, and play a particle system that starts at the origin and is moved to the
 * target one frame later. UpdateLaserPosition moves both ends afterwards without rescaling the
 * pivot or replaying the particles.
 */
using System.Collections;
using UnityEngine;

namespace Solrovik
{
    public sealed class LaserEffect : MonoBehaviour
    {
        [SerializeField] private LineRenderer laser;
        [SerializeField] private Transform laserScalePivot;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private float bulletSize;

        private Vector3 _targetPoint;

        public void CreateLaserToPoint(Vector3 targetPoint)
        {
            _targetPoint = targetPoint;

            laser.SetPosition(0, transform.position);
            laser.SetPosition(1, targetPoint);

            if (laserScalePivot != null)
            {
                var zScale = laserScalePivot.localScale;
                // The z scale is set to the world distance to the target; for example, a target 4
                // units away gives a z scale of 4.
                zScale.z = Vector3.Distance(targetPoint, transform.position);
                laserScalePivot.localScale = zScale;
            }

            if (particles != null)
            {
                StartCoroutine(SpawnLineParticles());
            }
        }

        public void UpdateLaserPosition(Vector3 currentPosition, Vector3 targetPoint)
        {
            _targetPoint = targetPoint;

            laser.SetPosition(0, currentPosition);
            laser.SetPosition(1, targetPoint);
        }

        private IEnumerator SpawnLineParticles()
        {
            particles.transform.position = transform.position;
            particles.Clear();
            particles.Play();

            // _targetPoint is read after this one-frame wait. An UpdateLaserPosition call during
            // that frame therefore changes where the particles end up.
            yield return null;

            particles.transform.position = _targetPoint;
        }
    }
}
