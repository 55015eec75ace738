// Stand-in for the NavMeshComponents package's NavMeshSurface: baking makes the surface's data; an update finishes a frame later.
using System;

namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshData navMeshData { get; set; }

        public void BuildNavMesh() => navMeshData = new NavMeshData { name = name };

        /// <summary>Rebuilds into the given data, done on the next frame; the surface must have been baked first.</summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data), "The NavMeshData to update is null.");
            return Engine.Operation(1, null);
        }
    }
}
