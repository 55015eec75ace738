/*
 * Shows an icon for the local player's current damage effect, checked every frame. When the local
 * player state has a DamagingEffectsController, the image takes the sprite matching its
 * TypeOfDamage and is shown. When that component is absent the image is hidden. While there is no
 * local player state nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class DamageTypeController : MonoBehaviour
    {
        public Sprite physicalDamage;
        public Sprite electriclDamage;
        public Sprite toxycDamage;
        public Sprite fireDamage;

        public Image _baseImage;
        
        void Update()
        {
            if (NetworkGameController.LocalPlayerState != null)
            {
                if (NetworkGameController.LocalPlayerState.TryGetComponent(out DamagingEffectsController effect))
                {
                    SetImageState(effect);
                    return;
                }

                _baseImage.gameObject.SetActive(false);
            }
        }

        private void SetImageState(DamagingEffectsController effect = null)
        {
            // A TypeOfDamage value outside the four listed arms throws InvalidOperationException,
            // so each new damage type needs its own sprite arm here.
            _baseImage.sprite = effect.TypeOfDamage switch
            {
                TypeOfDamage.Physical => physicalDamage,
                TypeOfDamage.Electric => electriclDamage,
                TypeOfDamage.Toxic => toxycDamage,
                TypeOfDamage.Fire => fireDamage,
                _ => throw new System.InvalidOperationException()
            };

            _baseImage.gameObject.SetActive(true);
        }
    }
}
