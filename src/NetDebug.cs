using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
	/// <summary>
	/// For debug net messages
	/// </summary>
    public sealed class NetDebug : MonoBehaviour
    {
        public static NetDebug Instance { get; private set; }

        /// <summary>
        /// When false, the child canvas holding the debug text is hidden on Awake.
        /// </summary>
        [SerializeField] private bool _doDebugOnCanvas = true;
        [SerializeField] private Text[] _debugTextFields;

		private void Awake()
		{
			// Instance is taken from whichever NetDebug the search finds first, not necessarily
			// this component.
			Instance = FindObjectOfType<NetDebug>();
			if (Instance != null && !Instance._doDebugOnCanvas)
				Instance.GetComponentInChildren<Canvas>().gameObject.SetActive(false);
        }

        /// <summary>
        /// Body is empty, so every Log call in the game currently produces no output.
        /// </summary>
        public static void Log(string text)
        {
        }
    }
}
