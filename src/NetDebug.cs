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
        /// Writes to the log and, when shown on the canvas, scrolls the text fields up with the
        /// newest message last.
        /// </summary>
        public static void Log(string text)
        {
            Debug.Log(text);
            if (Instance == null || !Instance._doDebugOnCanvas)
                return;
            var fields = Instance._debugTextFields;
            for (var i = 0; i < fields.Length - 1; i++)
                fields[i].text = fields[i + 1].text;
            if (fields.Length > 0)
                fields[fields.Length - 1].text = text;
        }
    }
}
