/*
 * Toggles a pause flag on each press of Key and sets Time.timeScale to 0 or 1 every frame to match
 * it.
 */
using UnityEngine;

namespace Solrovik
{
	public class GameTimeStopper : MonoBehaviour
	{
		[SerializeField]public KeyCode Key;
		[SerializeField] private bool IsPause;

		private void Update()
		{
			if (Input.GetKeyDown(Key))
				IsPause = !IsPause;
			
			Time.timeScale = IsPause ? 0 : 1;
		}
	}
}
