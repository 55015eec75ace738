/*
 * Raises four death and resurrection events, one from each of four private parameterless methods
 * that the class itself never calls. A call with no subscriber does nothing.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class AnimationRootReciever : MonoBehaviour
    {
        public event System.Action DeadStart;
        public event System.Action DeadEnd;
        public event System.Action ResurrectedStart;
        public event System.Action ResurrectedEnd;

        private void OnDeadStart()
        {
            DeadStart?.Invoke();
        }

        private void OnDeadEnd()
        {
            DeadEnd?.Invoke();
        }

        private void OnResurrectStart()
        {
            ResurrectedStart?.Invoke();
        }

        private void OnResurrectEnd()
        {
            ResurrectedEnd?.Invoke();
        }
    }
}
