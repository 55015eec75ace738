/*
 * Destroys its object a set number of seconds after it wakes.
 */
using UnityEngine;

namespace Solrovik
{
	public sealed class DestroyableAfterTime : MonoBehaviour
	{
		[SerializeField]
		private float _destroyDelay;
		
		private void Awake()
		{
			Destroy(gameObject, _destroyDelay);
		}
	}
}
