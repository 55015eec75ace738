/*
 * Groups the inspector-assigned UI pieces of one connected player's entry: icon, name text, and
 * armor and health bar images. It exposes them read-only, so other code can fill them in but
 * cannot swap the references.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class ConnectedPlayerUI : MonoBehaviour
    {
        [SerializeField]
        Image           _characterIcon;
        
        [SerializeField]
        Text            _playerName;
        
        [SerializeField]
        Image           _armorImageBar;
        
        [SerializeField]
        Image           _healthImageBar;

        public Image  CharacterIcon  => _characterIcon;
        public Text   PlayearName    => _playerName;
        public Image  ArmorImageBar  => _armorImageBar;
        public Image  HealthImageBar => _healthImageBar;
    }
}
