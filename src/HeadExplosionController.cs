/*
 * Switches a body part between its normal look and an exploded look. Hiding tells the parent
 * material controller to hide the part, activates the explosion objects, raises the hide event and
 * fires the animator trigger. Showing reverses this and returns the animator to idle. Disabling
 * and enabling the component hide and show the part, but only once Start has run, so the first
 * enable does nothing.
 */
using System;
using CBG;
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
    public class HeadExplosionController : MonoBehaviour
    {
        [SerializeField] private string headExplosionTrigger = "Explosion";
        [SerializeField] private Animator headAnimator;
        [SerializeField] private GameObject[] headExplosionObjects;
        [Range(0, 100), SerializeField] private int headExplosionChance;
        private FPSMaterialController controller;
        /// <summary>
        /// Starts false, so the first show skips the controller call and only resets the effects.
        /// </summary>
        private bool hidden;
        private bool initialized;

        public UnityEvent onBodyHide = new UnityEvent();
        public UnityEvent onBodyShow = new UnityEvent();

        public FPSBodyPart bodyPart;

        public bool isHidden
        {
            get { return hidden; }
        }

        public FPSMaterialController materialController
        {
            get { return controller; }
        }

        public int explosionChance
        {
            get { return headExplosionChance; }
        }

        private void Awake()
        {
            controller = GetComponentInParent<FPSMaterialController>();

            // Explosion objects are made inactive before anything else runs.
            ResetExplosionComponents(false);
        }

        private void Start()
        {
            Init();
            ShowBodyPart();
        }

        private void OnEnable()
        {
            if (!initialized)
                return;

            ShowBodyPart();
        }

        private void OnDisable()
        {
            if (!initialized)
                return;

            HideBodyPart();
        }

        public void ShowBodyPart()
        {
            if (controller && hidden)
            {
                controller.ShowBodyPart(bodyPart);
                hidden = false;
            }

            ResetExplosionComponents(false);

            if (onBodyShow != null)
                onBodyShow.Invoke();

            if (headAnimator)
            {
                // Cleared so a trigger set while hidden does not replay the explosion after
                // showing.
                headAnimator.ResetTrigger(headExplosionTrigger);

                // Play acts only on an active animator, hence the check.
                if (headAnimator.isActiveAndEnabled)
                {
                    headAnimator.Play("Idle");
                }
            }
        }

        public void HideBodyPart()
        {
            if (controller && !hidden)
            {
                controller.HideBodyPart(bodyPart);
                hidden = true;
            }

            ResetExplosionComponents(true);

            if (onBodyHide != null)
                onBodyHide.Invoke();

            if (headAnimator)
            {
                headAnimator.SetTrigger(headExplosionTrigger);
            }
        }

        private void Init() => initialized = true;

        private void ResetExplosionComponents(bool state)
        {
            foreach (var headComponent in headExplosionObjects)
            {
                headComponent.SetActive(state);
            }
        }
    }
}
