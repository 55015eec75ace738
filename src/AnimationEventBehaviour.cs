/*
 * Relays animation-driven calls to C# events. Each public method raises one event through
 * TryCallEvent. The serialized _isCallingEvents flag gates all of them, so turning it off silences
 * every event, the audio clip one included.
 */
using System;
using UnityEngine;

namespace Solrovik 
{
    public sealed class AnimationEventBehaviour : MonoBehaviour
    {
        #region Public Fields
        
        public event System.Action OnShootStart;
        public event System.Action OnShootEnd;
        public event System.Action OnReloadStart;
        public event System.Action OnReloadEnd;
        public event System.Action OnWeaponHidden;
        public event System.Action OnWeaponGot;
        public event Action<int> OnPlayAudioClip;

        public bool IsCallingEvents => _isCallingEvents;

        #endregion

        /// <summary>
        /// When false, TryCallEvent drops every call and listeners get nothing. It is set only in
        /// the inspector here.
        /// </summary>
        [SerializeField]
        private bool _isCallingEvents;

        private void TryCallEvent(Action eventToCall)
        {
            if (_isCallingEvents && eventToCall != null)
            {
                eventToCall();
            }
        }

        public void ShootStart()
        {
            TryCallEvent(OnShootStart);
        }

        public void ShootEnd()
        {
            TryCallEvent(OnShootEnd);
        }

        public void ReloadStart()
        {
            TryCallEvent(OnReloadStart);
        }

        public void ReloadEnd()
        {
            TryCallEvent(OnReloadEnd);
        }

        public void HideWeapon()
        {
            TryCallEvent(OnWeaponHidden);
        }

        public void GetWeapon()
        {
            TryCallEvent(OnWeaponGot);
        }

        public void PlayAudioClip(int clipId)
        {
            // The event is wrapped in a lambda so it passes the same flag check as the others. The
            // lambda is never null, so ?.Invoke is what guards a missing subscriber.
            TryCallEvent(() => OnPlayAudioClip?.Invoke(clipId));
        }
    }
}
