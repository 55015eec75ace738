/*
 * Adds static extra health and armor to the PlayerState on the same object when it wakes.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(PlayerState))]
    public class PlayerStatesBuffer : MonoBehaviour
    {
        #region < —————— Player state data > Fields ——————— >

        /// <summary>
        /// Static, so values set before a player object wakes apply to every player created after.
        /// </summary>
        public static int extraHealth;
        public static int extraArmor;
        #endregion

        #region < —————— Local Data > Fields ——————— > 

        private PlayerState _playerState;
        #endregion

        #region < —————— Local Data > Methods ——————— >

        private void Awake()
        {
            Initialize();
        }

        #endregion

        #region < —————— Specific Data > Methods ——————— >

        private void Initialize()
        {
            // Present because RequireComponent guarantees a PlayerState on this object.
            _playerState = this.GetComponent<PlayerState>();
            _playerState.ChangeMaxHealthAmount(extraHealth);
            _playerState.ChangeMaxArmorAmount(extraArmor);
        }
        #endregion
    }
}
