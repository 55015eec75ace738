/*
 * Coroutine that moves a camera to a random local position every frame for a given time, then
 * returns it to where it started.
 */
using UnityEngine;
using System.Collections;

namespace Solrovik {
    public class CameraShake 
    {
        public static IEnumerator Shake(Camera camera, float duration, float magnitude, float borderX, float borderY)
        {
            float elapsed = 0.0f;

            Vector3 originalPos = camera.transform.localPosition;

            while (elapsed < duration)
            {
                // Each offset is drawn within plus or minus the border and then scaled. For
                // example, borderX 0.5 and magnitude 2 give x in -1..1. The offsets replace the
                // original x and y instead of adding to them.
                float x = UnityEngine.Random.Range(-borderX, borderX) * magnitude;
                float y = UnityEngine.Random.Range(-borderY, borderY) * magnitude;

                camera.transform.localPosition = new Vector3(x, y, originalPos.z);

                elapsed += Time.deltaTime;
                // wait one frame
                yield return null;
            }

            camera.transform.localPosition = originalPos;
        }
    }
}
