/*
 * Turns mouse movement into local yaw and/or pitch on its own transform. Only the owning client
 * does this, and only while the player is alive. Each frame, Update feeds the scaled Mouse X and
 * Mouse Y input into the RotationX and RotationY properties, whose setters write the angles
 * straight into localEulerAngles. Sensitivity is clamped to 1..10 and follows SensitivitySlider
 * through its change event. Y inversion is read from PlayerPrefs on enable. Initialize seeds the
 * stored angles from the current pose.
 */
using Photon.Pun;
using UnityEngine;

namespace Solrovik
{
    public class MouseLook : MonoBehaviour, IInitialize
    {
        public enum LookAxes
        {
            Vertical,
            Horizontal,
            Both
        }
        /// <summary>
        /// Chooses which input handler Update runs and which stored angle this transform shows.
        /// </summary>
        public LookAxes lookAxis;

        [Header("Mouse Settings")]
        [Range(1, 10)] public float sensitivity = 3.5f;

        [Header("Limits")]
        [Range(-90, 90)] public float minAngleY = -90f;
        [Range(-90, 90)] public float maxAngleY = 90f;

        /// <summary>
        /// Accumulated angles in degrees. Yaw is never wrapped and keeps growing. Pitch is clamped
        /// to the minAngleY..maxAngleY range.
        /// </summary>
        private float _rotationX, _rotationY;

        private bool isInit = false;
        private bool isInversion;

        private PhotonView _photonView;

        public float RotationX
        {
            get { return _rotationX; }
            // Every write to yaw is applied to the transform immediately, whatever lookAxis is set
            // to.
            set
            {
                _rotationX = value;
                ApplyHorizontalMove();
            }
        }

        public float RotationY
        {
            get { return _rotationY; }
            // Pitch is applied only in Vertical mode. In Both mode the value is stored and clamped
            // but never written to this transform.
            set
            {
                _rotationY = value;
                if (lookAxis == LookAxes.Vertical) ApplyVerticalMove();
            }
        }

        /// <summary>
        /// Scaled mouse input from the latest frame that ran the matching handler; the value is not
        /// reset on frames without input.
        /// </summary>
        public float deltaRotationX { get; private set; }
        public float deltaRotationY  { get; private set; }
        
        void Awake()
        {
            // The PhotonView sits on the root object, and Update reads it to skip copies this
            // client does not own.
            _photonView = transform.root.GetComponent<PhotonView>();
            SensitivitySlider.SensitivityChanged += UpdateMouseSensativeSpeed;
            SensitivitySlider.Sensa(SensitivitySlider.Sensitivity);
        }

        void OnEnable()
        {
            
            // PlayerPrefs.GetInt returns 0 for a missing key, so the look stays non-inverted until
            // the pref is set to 1.
            isInversion = PlayerPrefs.GetInt("Mouse_Y_Inversion") == 1;
            sensitivity = Mathf.Clamp(SensitivitySlider.Sensitivity, 1f, 10f);
            
        }

        void Update()
        {
            // Remote copies in network play and dead players receive no mouse input, so their
            // transforms keep whatever pose is set from elsewhere.
            if (NetworkMainController.IsPlayingNet && !_photonView.IsMine) return;
            if (!PlayerState.Instance.IsAlive) return;
            
            if (lookAxis == LookAxes.Vertical) OnVerticalRotate();
            else if (lookAxis == LookAxes.Horizontal) OnHorizontalRotate();
            else if (lookAxis == LookAxes.Both) OnBothRotate();
        }

        private void OnDestroy()
        {
            SensitivitySlider.SensitivityChanged -= UpdateMouseSensativeSpeed;
        }

        #region Interface methods

        /// <summary>
        /// Copies the starting angles from the transform once: yaw from its Y angle, and pitch
        /// from its X angle taken as -180..180, so the first mouse move starts from them.
        /// </summary>
        public void Initialize()
        {
            if (!isInit)
            {
                isInit = true;
                RotationX = transform.localEulerAngles.y;
                // A stored euler X of 350 becomes a pitch of -10, which lies inside the -90..90
                // clamp instead of far outside it.
                RotationY = Mathf.DeltaAngle(0f, transform.localEulerAngles.x);
            }
        }

        #endregion

        #region Rotate and Move Logic

        private void OnHorizontalRotate()
        {
            if (lookAxis == LookAxes.Vertical)
            {
                Debug.Log("mistake");
            }

            // With sensitivity 3.5 and a Mouse X of 0.4, yaw grows by 1.4 degrees this frame.
            deltaRotationX = Input.GetAxis("Mouse X") * sensitivity;
            RotationX += deltaRotationX;
        }

        private void OnVerticalRotate()
        {
            if (lookAxis == LookAxes.Horizontal)
            {
                Debug.Log("mistake");
            }

            deltaRotationY = Input.GetAxis("Mouse Y") * sensitivity;
            // Moving the mouse up lowers the pitch value. Example: sensitivity 3.5 and Mouse Y 0.2
            // take pitch from 10 to 9.3, or to 10.7 when inversion is on.
            RotationY -= isInversion ? -deltaRotationY : deltaRotationY;
            // The setter runs twice, before and after the clamp, so the transform ends the frame
            // at the clamped angle.
            RotationY = Mathf.Clamp(RotationY, minAngleY, maxAngleY);
        }

        /// <summary>
        /// Only the X angle is replaced; the current Y and Z angles are kept.
        /// </summary>
        private void ApplyVerticalMove() =>
            transform.localEulerAngles = new Vector3(RotationY, transform.localEulerAngles.y, transform.localEulerAngles.z);

        private void ApplyHorizontalMove() =>
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, RotationX, transform.localEulerAngles.z);          

        private void OnBothRotate()
        {
            OnHorizontalRotate();
            OnVerticalRotate();
        }

        #endregion

        #region UpdateSensitivity

        /// <summary>
        /// SensitivitySlider.SensitivityChanged handler; it clamps to the same 1..10 range that
        /// OnEnable uses.
        /// </summary>
        private void UpdateMouseSensativeSpeed()
        {
            sensitivity = Mathf.Clamp(SensitivitySlider.Sensitivity, 1f, 10f);
        }

        #endregion

    }
}
