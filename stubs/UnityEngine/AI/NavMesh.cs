// Stand-in for Unity's navigation: agents that walk straight to their destination, and a nav mesh that holds every point.
using System;
using System.Linq;

namespace UnityEngine.AI
{
    /// <summary>
    /// Walks straight toward its destination at its speed each frame, up to the stopping distance, facing where it goes.
    /// As in Unity, a disabled agent loses its path, and setting a path or stopping one while inactive is an error.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [NonSerialized] private Vector3 _destination;
        [NonSerialized] private bool _hasDestination;
        [NonSerialized] private bool _isStopped;
        [NonSerialized] private Vector3 _velocity;

        public float speed { get; set; } = 3.5f;

        public float stoppingDistance { get; set; }

        public float height { get; set; } = 2f;

        public Vector3 destination
        {
            get => _hasDestination ? _destination : transform.position;
            set => SetDestination(value);
        }

        public bool hasPath => _hasDestination;

        /// <summary>The straight distance left to the destination; 0 without one.</summary>
        public float remainingDistance => _hasDestination ? Vector3.Distance(transform.position, _destination) : 0f;

        public bool isStopped
        {
            get => _isStopped;
            set
            {
                if (ReportInactive("isStopped"))
                    return;
                _isStopped = value;
                if (value)
                    _velocity = Vector3.zero;
            }
        }

        public Vector3 velocity => _velocity;

        public bool SetDestination(Vector3 target)
        {
            if (ReportInactive("SetDestination"))
                return false;
            _destination = target;
            _hasDestination = true;
            return true;
        }

        /// <summary>Every point can be reached straight, so the path is always complete.</summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (ReportInactive("CalculatePath"))
                return false;
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ClearPath();
            return true;
        }

        private void ClearPath()
        {
            _hasDestination = false;
            _velocity = Vector3.zero;
        }

        /// <summary>One frame of walking for every enabled agent on an active object in the world.</summary>
        internal static void StepAll()
        {
            foreach (var agent in Engine.WorldComponents(false).OfType<NavMeshAgent>().ToList())
            {
                if (!agent.destroyed && agent.isActiveAndEnabled)
                    agent.Step(Time.deltaTime);
            }
        }

        private void Step(float deltaTime)
        {
            var position = transform.position;
            var offset = _destination - position;
            var distance = offset.magnitude;
            var walk = Mathf.Min(speed * deltaTime, distance - stoppingDistance);
            if (!_hasDestination || _isStopped || walk <= 0f || deltaTime <= 0f)
            {
                _velocity = Vector3.zero;
                return;
            }
            var direction = offset / distance;
            transform.position = position + direction * walk;
            _velocity = direction * (walk / deltaTime);
            var flat = new Vector3(direction.x, 0f, direction.z);
            if (flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(flat);
        }

        private void OnDisable() => ClearPath();

        private bool ReportInactive(string member)
        {
            if (isActiveAndEnabled)
                return false;
            Debug.LogError($"\"{member}\" can only be called on an active agent that has been placed on a NavMesh. ({name})");
            return true;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The nav mesh covers everything: the nearest point is the one asked.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public sealed class NavMeshData : Object
    {
    }
}
