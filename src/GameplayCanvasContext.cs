/*
 * Holds Inspector-assigned references to the gameplay HUD and exposes each through a read-only
 * property, so other scripts reach the HUD through one component. NetworkGameController finds it
 * with FindObjectOfType including inactive objects, then drives the connection banner through
 * these references.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    /// <summary>
    /// Context for canvas in gameplay
    /// </summary>
    public sealed class GameplayCanvasContext : MonoBehaviour
    {
        [SerializeField] private Image _characterIcon;
        [SerializeField] private Text _characterName;
        [SerializeField] private GameObject _crosshairParts;
        [SerializeField] private GameObject _auromaticRifleCrosshair;
        [SerializeField] private GameObject _sniperCrosshair;
        [SerializeField] private GameObject _resurrections;
        [Header("Net connecting and disconnecting")]
        [SerializeField] private GameObject _connectedPlayerTextElement;
        /// <summary>
        /// NetworkGameController activates only one of the connected and disconnected elements at a
        /// time, turning the other off before it shows a banner.
        /// </summary>
        [SerializeField] private GameObject _disconnectedPlayerTextElement;
        [SerializeField] private Text _connectedPlayerNameText;
        [SerializeField] private Text _disconnectedPlayerNameText;
        /// <summary>
        /// Fading this group's alpha between 0 and 1 shows or hides the connection banner.
        /// NetworkGameController sets alpha to 0 and activates its object in Awake, so later tweens
        /// only need to change the alpha.
        /// </summary>
        [SerializeField] private CanvasGroup _connectionPlayersCanvasGroup;
        [Header("Connected players UI")]
        [SerializeField] private GameObject _connectedPlayerUIPrefab;
        [SerializeField] private GameObject _showConnectedPlayersUIElements;

        public Image CharacterIcon => _characterIcon;
        public Text CharacterName => _characterName;
        public Text ConnectedPlayerNameText => _connectedPlayerNameText;
        public Text DisconnectedPlayerNameText => _disconnectedPlayerNameText;
        public GameObject CrosshairParts => _crosshairParts;
        public GameObject AutomatocRifleCrosshair => _auromaticRifleCrosshair;
        public GameObject SniperCrosshair => _sniperCrosshair;
        public GameObject Resurrections => _resurrections;
        public GameObject ConnectedPlayerTextElement => _connectedPlayerTextElement;
        public GameObject DisconnectedPlayerTextElement => _disconnectedPlayerTextElement;
        public GameObject ConnectedPlayerUIPrefab => _connectedPlayerUIPrefab;
        /// <summary>
        /// The property name begins with an underscore, but it returns the serialized
        /// _showConnectedPlayersUIElements field.
        /// </summary>
        public GameObject _showConnectedPlayerUIElements => _showConnectedPlayersUIElements;
        public CanvasGroup ConnectionPlayersCanvasGroup => _connectionPlayersCanvasGroup;
    }
}
