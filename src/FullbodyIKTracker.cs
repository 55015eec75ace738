/*
 * Turns a character's body, head and eyes toward the point the player camera is aiming at, using
 * the Animator's look-at IK. Awake caches the Animator on this object and the MouseLook held by
 * the PlayerMovement on the root object. Each IK pass then retargets the look point from that
 * camera and applies the five inspector weights.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(Animator))]
    public sealed class FullbodyIKTracker : MonoBehaviour
    {
        [Header("IK fullbody settings")]
        [SerializeField]
        private float _animatorIKTotalWeight;
        
        [SerializeField]
        private float _animatorIKBodyWeight;
        
        [SerializeField]
        private float _animatorIKHeadWeight;
        
        [SerializeField]
        private float _animatorIKEyesWeight;
        
        [SerializeField]
        private float _animatorIKClampWeight;
        

        private Animator  _currentBodyAnimator;
        private MouseLook _mouseAimLook;
            
        private void Awake()
        {
            _currentBodyAnimator = GetComponent<Animator>();
            
            // Needs a PlayerMovement on the topmost transform; without one, reading cameraRoot
            // throws here.
            _mouseAimLook        = transform.root.GetComponent<PlayerMovement>().cameraRoot;
        }
        
        /// <summary>
        /// Unity calls this only when IK Pass is enabled on an Animator layer.
        /// </summary>
        private void OnAnimatorIK(int layerIndex)
        {
            // The target lies one unit along the camera's forward and one along its up from its
            // position: a camera at (0, 1.6, 0) facing +z gives (0, 2.6, 1).
            _currentBodyAnimator.SetLookAtPosition(_mouseAimLook.transform.position + _mouseAimLook.transform.forward + _mouseAimLook.transform.up);
            _currentBodyAnimator.SetLookAtWeight(_animatorIKTotalWeight, _animatorIKBodyWeight, _animatorIKHeadWeight, _animatorIKEyesWeight, _animatorIKClampWeight);
        }
    }
}
