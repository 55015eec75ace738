using UnityEngine;

namespace Solrovik
{
	/// <summary>
	/// Stores local username and device ID with local save
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class LocalUserData : MonoBehaviour
	{
        /// <summary>
        /// Reads straight from PlayerPrefs each time, so it reflects a save immediately without
        /// caching; an unset key returns an empty string.
        /// </summary>
        public static string Username => PlayerPrefs.GetString(PLAYER_NICKNAME_KEY);
        /// <summary>
        /// An unset key reads as 0, which is what marks the ID as uninitialized.
        /// </summary>
        public static int UserID => PlayerPrefs.GetInt(PLAYER_ID_KEY);

        private static readonly string PLAYER_NICKNAME_KEY = "PlayerNickname";
        private static readonly string PLAYER_ID_KEY = "PlayerID";
        private static readonly string PLAYER_DEFAULT_NICKNAME = "Default";
        private static readonly int PLAYER_MAX_ID = 1000000000;

        private UsernameSaver[] _usernameSavers;

		public event System.Action<string> UserNameChanged;

		#region Mono
		private void Awake()
		{
			// The ID must exist before anything reads UserID, so this runs first in Awake.
			TrySetNewUserID();
			
			FindUsernameSavers();
			
			// Subscribing before the default is written means listeners attached to savers are
			// already wired when the first UserNameChanged may fire.
			SubscribeEvents();
			
			TrySetDefaultUserName();
		}

        private void OnDestroy()
        {
            UnsubscribeEvents();
        }
        #endregion

        #region Find
		/// <summary>
		/// Find all UsernameSaver scripts in scene
		/// </summary>
        private void FindUsernameSavers()
		{
            // Passing true includes inactive savers, so username fields on hidden panels still
            // save.
            _usernameSavers = FindObjectsOfType<UsernameSaver>(true);
        }
        #endregion

        #region Events
		/// <summary>
		/// Subscribe to UsernameSavers events
		/// </summary>
        private void SubscribeEvents()
        {
            foreach (var usernameSaver in _usernameSavers)
            {
                usernameSaver.UsernameFieldValueChanged += SetNewUsername;
            }
        }

		/// <summary>
		/// Unsubscribe from UsernameSavers events
		/// </summary>
        private void UnsubscribeEvents()
        {
            foreach (var usernameSaver in _usernameSavers)
            {
				usernameSaver.UsernameFieldValueChanged -= SetNewUsername;
            }
        }

		/// <summary>
		/// Save new username
		/// </summary>
        private void SetNewUsername(string username)
		{
			PlayerPrefs.SetString(PLAYER_NICKNAME_KEY, username);

			// Fires with the value re-read from PlayerPrefs rather than the argument, keeping
			// listeners in step with what was stored.
			UserNameChanged?.Invoke(Username);
		}
		#endregion

		#region Set default
		/// <summary>
		/// Set new ID if the ID is uninitialized
		/// </summary>
        private void TrySetNewUserID()
        {
            // Random.Range with ints excludes the max, giving 0 to 999999999; drawing 0 leaves the
            // ID looking uninitialized, so a new one is drawn on the next Awake.
            if (UserID == 0)
                PlayerPrefs.SetInt(PLAYER_ID_KEY, Random.Range(0, PLAYER_MAX_ID));
        }

        /// <summary>
        /// Save default nickname if the username is uninitialized
        /// </summary>
        private void TrySetDefaultUserName()
        {
            // Only an empty stored name is replaced; any non-empty name, including whitespace, is
            // kept.
            if (Username.Equals(string.Empty))
            {
				PlayerPrefs.SetString(PLAYER_NICKNAME_KEY, PLAYER_DEFAULT_NICKNAME);

				UserNameChanged?.Invoke(Username);
			}
		}
		#endregion
	}
}
