/*
 * An empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace Solrovik
{
    public class BuildingAnalyzer : MonoBehaviour
    {
        
    }
}
