using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Shows a weapon in its HUD inventory slot: its picture and the rounds in its clip, kept
    /// current while the weapon is held.
    /// </summary>
    [RequireComponent(typeof(ShootingWeaponBehaviour))]
    public class WeaponUI : MonoBehaviour
    {
        [SerializeField] private Sprite _weaponSprite;

        [HideInInspector] public WeaponState weaponStateUI;

        private ShootingWeaponBehaviour _weapon;

        /// <summary>
        /// The weapon's object is active while it is held, so its slot is shown selected then.
        /// </summary>
        private void OnEnable()
        {
            if (_weapon != null)
                Enable(true);
        }

        private void OnDisable()
        {
            if (_weapon != null)
                Enable(false);
        }

        private void LateUpdate()
        {
            if (_weapon != null)
                RefreshUIInformation();
        }

        public void Initialize()
        {
            _weapon = GetComponent<ShootingWeaponBehaviour>();
            weaponStateUI.weaponImage.sprite = _weaponSprite;
        }

        public void RefreshUIInformation()
        {
            weaponStateUI.currentAmmunitionText.text = _weapon.CurrentAmmunition.ToString();
            weaponStateUI.spareAmmunitionText.text = _weapon.MaxAmmunitionInClip.ToString();
        }

        /// <summary>
        /// The slot of the weapon in hand is shown selected, the other one dimmed.
        /// </summary>
        public void Enable(bool enable) => FindObjectOfType<EntityInventoryController>(true).WeaponStateEnable(enable, weaponStateUI);
    }
}
