/*
 * While enabled, the main camera's post-process layer is on and the weapon camera's layer is off.
 * Disabling swaps them back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

namespace Solrovik
{
    public class SniperCrosshair : MonoBehaviour
    {
        [SerializeField] 
        private PostProcessLayer _mainPostProcessLayer;
        [SerializeField] 
        private PostProcessLayer _weaponPostProcessLayer;

        private void Awake()
        {
            // Unassigned layers are looked up on Camera.main and on the object named "Weapon
            // Camera".
            if (_mainPostProcessLayer == null)
                _mainPostProcessLayer = Camera.main.GetComponent<PostProcessLayer>();

            if (_weaponPostProcessLayer == null)
                _weaponPostProcessLayer = GameObject.Find("Weapon Camera").GetComponent<PostProcessLayer>();
        }

        private void OnEnable()
        {
            _mainPostProcessLayer.enabled = true;
            _weaponPostProcessLayer.enabled = false;
        }

        private void OnDisable()
        {
            _mainPostProcessLayer.enabled = false;
            _weaponPostProcessLayer.enabled = true;
        }
    }
}
