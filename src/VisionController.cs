/*
 * Finds an object tagged Enemy by casting fans of rays from an Eye, which bundles an origin
 * transform, a range and a view angle in degrees. LookForEnemies sweeps a flat arc in the eye's
 * local horizontal plane, while RealEyeLookForEnemies sweeps rays around the rim of a cone. Both
 * return the first tagged transform a ray hits, or null, and draw each ray for debugging.
 */
using UnityEngine;
using UnityEngine.AI;
using System;

namespace Solrovik
{
    [Serializable]
    public struct Eye
    {
        public Transform eyePoint;
        public float distance;
        public float angle;

        public Eye(Transform eye_point, float vision_distance, float vision_angle)
        {
            eyePoint = eye_point;
            distance = vision_distance;
            angle = vision_angle;
        }
    }

    public class VisionController : MonoBehaviour
    {
        public static Transform LookForEnemies(Eye eye, float visionStep = 0.075f)
        {
            // The arc is measured from local x, so starting at (180 - angle) / 2 centres it on
            // local z; for angle 90 it runs from 45 to 135 degrees, converted to radians and
            // stepped by visionStep radians.
            float startingAngle = (180 - eye.angle) / 2 * Mathf.Deg2Rad;
            for (float angle = startingAngle; angle < Mathf.PI - startingAngle; angle += visionStep)
            {
                float xAxis = eye.distance * Mathf.Cos(angle);
                float zAxis = eye.distance * Mathf.Sin(angle);
                Vector3 starting = new Vector3(xAxis, 0, zAxis);
                starting = eye.eyePoint.TransformDirection(starting);

                Ray forwardRay = new Ray(eye.eyePoint.position, starting);
                Debug.DrawRay(eye.eyePoint.position, starting, Color.blue);
                RaycastHit hit;
                if (Physics.Raycast(forwardRay, out hit, eye.distance))
                {
                    // Only the first collider along each ray counts, so an enemy behind other
                    // geometry is not found.
                    if (hit.transform.CompareTag("Enemy"))
                    {
                        return hit.transform;
                    }
                }
            }
            return null;
        }

        public static Transform RealEyeLookForEnemies(Eye eye, float visionStep = 10)
        {
            // Rim radius at the cone's base; for distance 10 and angle 90 it is 10 * tan 45 = 10.
            float maxOfLocalX = eye.distance * Mathf.Tan(eye.angle / 2 * Mathf.Deg2Rad);

            Vector3 maxOfLocalRight = Vector3.zero;

            //Calculation of the maximum distance of the cone - hypotenuse
            float maxOfVisionDistance = Mathf.Sqrt(Mathf.Pow(eye.distance, 2) + Mathf.Pow(maxOfLocalX, 2));
            // Here visionStep is in degrees; the default of 10 gives 36 rim rays, and no ray goes
            // down the centre.
            for (float currentAngle = 0; currentAngle < 360; currentAngle += visionStep)
            {
                maxOfLocalRight.x = maxOfLocalX * Mathf.Cos(currentAngle * Mathf.Deg2Rad);
                maxOfLocalRight.y = maxOfLocalX * Mathf.Sin(currentAngle * Mathf.Deg2Rad);

                // Forward is scaled by distance like the offset, so the rim lies eye.angle / 2 off
                // forward whatever the distance.
                Vector3 localPointer = eye.eyePoint.forward * eye.distance + eye.eyePoint.up * maxOfLocalRight.y + eye.eyePoint.right * maxOfLocalRight.x;

                Debug.DrawRay(eye.eyePoint.position, localPointer.normalized * maxOfVisionDistance, Color.blue, 1);
                if (Physics.Raycast(new Ray(eye.eyePoint.position, localPointer), out RaycastHit rayHit, maxOfVisionDistance))
                {
                    if (rayHit.transform.CompareTag("Enemy"))
                    {
                        return rayHit.transform;
                    }
                }
            }

            return null;
        }
    }
}
