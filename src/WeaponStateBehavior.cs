using System;

namespace Solrovik
{
    /// <summary>
    /// One state of a weapon's state machine: the states it may go on to, and what runs on entering
    /// and leaving it.
    /// </summary>
    public class WeaponStateBehavior
    {
        private readonly WeaponStates[] _connectedStates;

        public WeaponStateBehavior(WeaponStates stateName, WeaponStates[] connected, Action onEnter = null, Action onExit = null)
        {
            StateName = stateName;
            _connectedStates = connected;
            OnEnterState = onEnter;
            OnExitState = onExit;
        }

        public WeaponStates StateName { get; }
        public Action OnEnterState { get; }
        public Action OnExitState { get; }

        public bool IsConnectedWith(WeaponStates state) => Array.IndexOf(_connectedStates, state) >= 0;
    }
}
