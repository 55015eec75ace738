/*
 * Toggles a light on the local player's character and mirrors other players' toggles over the
 * network. The owning copy reads the switch button and broadcasts its owner's actor number with
 * the new state. Copies on remote characters apply that broadcast when the actor number matches
 * their owner. The light starts off.
 */
using UnityEngine;

namespace Solrovik
{
	[RequireComponent(typeof(Light))]
	public class FlashlightController : MonoBehaviour, IInitialize
	{
		private Light _flashlight;
		private PlayerState _playerState;
		public bool MainPlayerIsOwner { get; private set; }
		public bool IsTernOn { get; private set; } = false;
		
		private void Awake() => Initialize();
		
		public void Initialize()
		{
			_playerState = transform.root.GetComponent<PlayerState>();
			// Owned when the main camera sits under the same root. Other copies disable Update so
			// they ignore input.
			MainPlayerIsOwner = transform.root == Camera.main.transform.root;
			
			if (!MainPlayerIsOwner)
			{
				enabled = false;
			}
				
			_flashlight = GetComponent<Light>();
			_flashlight.enabled = IsTernOn;

			if (NetworkMainController.IsPlayingNet && !_playerState.PlayerView.IsMine)
			{
				NetworkMainController.PlayerActivatedFlashlight += SwitchFlashlightOverNet;
			}
		}

		private void Update()
		{
			if (Input.GetButtonDown("Flashlight Switch"))
			{
				SwitchFlashlight();
			}
		}

		private void OnDestroy()
		{
			NetworkMainController.PlayerActivatedFlashlight -= SwitchFlashlightOverNet;
		}

		public void SwitchFlashlight()
		{
			IsTernOn = !IsTernOn;
			_flashlight.enabled = IsTernOn;

			if (NetworkMainController.IsPlayingNet)
			{
				NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_ACTIVATED_FLASHLIGHT,
					new [] { _playerState.PlayerView.Owner.ActorNumber, IsTernOn ? 1 : 0 });
			}
		}
		
		private void SwitchFlashlightOverNet(int[] playerIdAndflashlightEnable)
		{
			// The message carries the actor number first, then 1 for on or 0 for off.
			if (playerIdAndflashlightEnable[0] == _playerState.PlayerView.Owner.ActorNumber)
			{
				IsTernOn = playerIdAndflashlightEnable[1] == 1;
				_flashlight.enabled = IsTernOn;
			}
		}
	}
}
