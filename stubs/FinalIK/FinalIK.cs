// Stand-in for Final IK: the IK components and their solvers, holding the targets and weights the game sets.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public abstract class IKSolver
    {
        /// <summary>How much the solver pulls the bones to its target, 0 to 1.</summary>
        public float IKPositionWeight = 1f;
    }

    [Serializable]
    public class IKSolverAim : IKSolver
    {
        /// <summary>What the aimed transform points at.</summary>
        public Transform target;

        /// <summary>The transform that is aimed (the gun).</summary>
        public Transform transform;
    }

    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
    }

    [Serializable]
    public class IKSolverLimb : IKSolver
    {
    }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public class LookAtIK : MonoBehaviour
    {
        public IKSolverLookAt solver = new IKSolverLookAt();
    }

    public class LimbIK : MonoBehaviour
    {
        public IKSolverLimb solver = new IKSolverLimb();
    }
}

namespace RootMotion.Demos
{
    /// <summary>Keeps the second hand on the gun; the game only turns it on and off.</summary>
    public class SecondHandOnGun : MonoBehaviour
    {
    }
}
