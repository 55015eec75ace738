/*
 * On Awake, finds every active NavMeshSurface in the loaded scenes and builds each one, so agents
 * have a mesh from the start. The static helpers let other code build or update a single surface.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Solrovik
{
    public class NavMeshManager : MonoBehaviour
    {
        public NavMeshSurface[] navMeshSurfaces { get; private set; } = new NavMeshSurface[0];
    
        private void Awake()
        {
            navMeshSurfaces = GetAllNavMeshSurfaces();
            BakeAllNavMeshSurfaces();
        }
    
        public static NavMeshSurface[] GetAllNavMeshSurfaces()
        {
            return FindObjectsOfType<NavMeshSurface>();
        }
    
        public static void BakeNavMeshSurface(NavMeshSurface surface)
        {
            surface.BuildNavMesh();
        }
        
        public static void UpdateNavMeshSurface(NavMeshSurface surface)
        {
            // Starts an asynchronous update from the surface's existing data. The returned
            // operation is discarded, so callers cannot wait for it here.
            surface.UpdateNavMesh(surface.navMeshData);
        }
    
        private void BakeAllNavMeshSurfaces()
        {
            foreach(var surface in navMeshSurfaces)
            {
                BakeNavMeshSurface(surface);
            }
        }
    }
}
