/*
 * Exposes one public method that sets the Unity quality level by its index in the project's
 * quality list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class ChangingGraphicsLevels : MonoBehaviour
    {
        public void SetQuality(int qualityIndex)
        {
            QualitySettings.SetQualityLevel(qualityIndex);
        }
    }
}
