/*
 * Base class for buildings that can be turned on and off. IsWorking starts true without calling
 * SwitchObject. Every later set stores the value and calls SwitchObject, which subclasses override
 * to react.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(BuildingState))]
    public abstract class SwitchableBuilding : MonoBehaviour
    {
        public float destroyDelay;
        private bool _workingNow = true;

        public bool IsWorking
        {
            get => _workingNow;
            set
            {
                _workingNow = value;
                SwitchObject(value);
            }
        }

        protected virtual void SwitchObject(bool active) { }
    }
}
