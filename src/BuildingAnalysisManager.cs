/*
 * An empty class derived from Singleton that adds no members.
 */
using UnityEngine;

namespace Solrovik
{
    public class BuildingAnalysisManager : Singleton<BuildingAnalysisManager>
    {
        
    }
}
