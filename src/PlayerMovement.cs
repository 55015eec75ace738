/*
 * Moves the locally controlled player each frame through a CharacterController, covering walking,
 * sprinting, jumping, dashing and gravity. Initialize must run first, after the local PlayerInfo
 * has built its animator controller; until then Update does nothing, and in network play it also
 * does nothing for players this client doesn't own. While alive, input drives a smoothed speed,
 * the jump tilt and any dash. Then, alive or not, the dash cooldown ticks, OnAirMove starts jumps
 * or dashes and adds gravity, and OnBakeMovement turns movementX, movementY and movementZ into one
 * Move call. Ground movement raises the static SwitchHandsIk event that PlayerInfo uses to toggle
 * hand IK.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(CharacterController))]
    public sealed class PlayerMovement : NetPlayerSingleton<PlayerMovement>, IInitialize
    {
        /// <summary>
        /// Its RotationY is tilted during the jump and fed to the animator; its local height is
        /// saved as defaultCameraHeight.
        /// </summary>
        public MouseLook cameraRoot;

        [HeaderAttribute("Move Settings")]
        [MinAttribute(0)] public float walkSpeed = 4;
        [MinAttribute(0)] public float sprintSpeed = 6;
        [MinAttribute(0)] public float crouchSpeed = 1.5f;
        public float crouchSpeedChanged = 1;
        /// <summary>
        /// speedChangeValue is how many units per second the current speed moves toward its target.
        /// A speedLag of -0.1 gives a dead band of 0.1 around the current speed, inside which it
        /// stays put.
        /// </summary>
        public float speedChangeValue = 10f;
        public float speedLag = -0.1f;
        public float rotationChangeSpeed = 0.01f;

        [Header("Dash Settings")]
        [SerializeField] private float _dashForce;
        [SerializeField] private float _dashTime;
        [SerializeField] private float _dashCooldown;

        /// <summary>
        /// _dashTimer counts down the running dash. _dashCooldownTimer counts down to 0, and at 0 a
        /// dash is available.
        /// </summary>
        private float _dashTimer;
        private float _dashCooldownTimer;

        private bool _isDashing;
        /// <summary>
        /// A world-space velocity fixed when the dash starts, so turning during the dash does not
        /// steer it.
        /// </summary>
        private Vector3 _dashVector;

        [HeaderAttribute("Crouch Settings")]
        [MinAttribute(0)] public float playerHeightOnCrouch = 0.85f;

        [HeaderAttribute("Jump Settings")]
        [MinAttribute(0)] public float jumpForce = 13.5f;
        [MinAttribute(0)] public float fallingSpeed = 5f;
        [MinAttribute(0)] public float jumpMinimizeTimer = 0.2f;
        [RangeAttribute(0, 45)] public float deltaAngleXOnJump = 4;

        /// <summary>
        /// Counts down from jumpMinimizeTimer in each jump phase and is reset when that phase ends.
        /// </summary>
        private float _jumpMinimizeTimer;
        private float _defaultCameraRotationY;

        /// <summary>
        /// The height at jump start and the first airborne height; both are cleared only after a
        /// recorded difference above 3 units.
        /// </summary>
        private float _heightBeforeJump;
        private float _heightAfterJump;

        private float _currentSpeed;

        [HeaderAttribute("Audio Settings")]
        public AudioClip[] walkClips = new AudioClip[0];
        public AudioClip[] sprintClips = new AudioClip[0];
        public AudioClip[] crouchClips = new AudioClip[0];
        public AudioClip[] jumpClips = new AudioClip[0];
        public AudioSource audioSource;

        [HideInInspector]
        public Vector3 movement = Vector3.zero;

        private float _axisY;

        /// <summary>
        /// The setter steps toward the requested value instead of assigning it. With
        /// speedChangeValue 10 and a 0.02 s frame, each step is 0.2. From 3.85 with a target of 4,
        /// the check 4 &gt; 3.95 adds 0.2 to give 4.05; then neither 4 &gt; 4.15 nor 4 &lt; 3.95
        /// holds, so the speed settles there.
        /// </summary>
        public float currentMoveSpeed
        {
            get { return _currentSpeed; }
            set
            {
                if (_currentSpeed != value)
                {
                    if (value > _currentSpeed - speedLag)
                    {
                        _currentSpeed += speedChangeValue * Time.deltaTime;
                    }
                    else if (value < _currentSpeed + speedLag)
                    {
                        _currentSpeed -= speedChangeValue * Time.deltaTime;
                    }
                }

                _currentSpeed = Mathf.Clamp(_currentSpeed, 0, 8f);
            }
        }

        private float _deltaRotationY;
        /// <summary>
        /// Steps by rotationChangeSpeed per second toward the value with no dead band, clamped to
        /// [-10, 10]. SetAxisInput writes the backing field directly, so the getter returns the
        /// camera delta.
        /// </summary>
        public float currentDeltaRotationY
        {
            get { return _deltaRotationY; }
            set
            {
                if (_deltaRotationY != value)
                {
                    if (value > _deltaRotationY)
                    {
                        _deltaRotationY += rotationChangeSpeed * Time.deltaTime;
                    }
                    else if (value < _deltaRotationY)
                    {
                        _deltaRotationY -= rotationChangeSpeed * Time.deltaTime;
                    }
                }

                _deltaRotationY = Mathf.Clamp(_deltaRotationY, -10, 10);
            }
        }

        public float defaultCameraHeight { get; set; }

        /// <summary>
        /// The fraction of the cooldown elapsed. With a 2 s cooldown and 0.5 s left, (2 - 0.5) / 2
        /// gives 0.75; it is 1 when a dash is ready.
        /// </summary>
        public float DashPart
        {
            get { return (_dashCooldown - _dashCooldownTimer) / _dashCooldown; }
        }

        public float defaultHeight { get; set; } = 2;
        public float defaultRadius { get; set; } = 0.5f;

        /// <summary>
        /// isJump is true during the crouch before take-off. jumpEnd is false from take-off until
        /// the arms' tilt is undone.
        /// </summary>
        public bool isCrouching { get; private set; }
        public bool isJump { get; private set; }
        public bool jumpEnd { get; private set; } = true;

        private bool _isInitialize;

        /// <summary>
        /// Sphere-casts down from the player's position with the controller's radius over height/2
        /// - radius/2, for example 2/2 - 0.5/2 = 0.75, against every layer except 15. A trigger hit
        /// does not count as ground.
        /// </summary>
        private bool _isGrounded
        {
            get
            {
                Ray ray = new Ray(transform.position, -transform.up);
                RaycastHit hit;
                float radius = characterController.radius;
                float maxDistance = characterController.height / 2 - radius / 2;
                int layerMask = 1 << 15;
                layerMask = ~layerMask;

                return Physics.SphereCast(ray, radius, out hit, maxDistance, layerMask) && !hit.collider.isTrigger;
            }
        }

        private MouseLook _horizontalCamera;

        /// <summary>
        /// Raised every frame from OnGroundMove with false while sprinting and true otherwise, plus
        /// the owner's actor number, or -1 offline.
        /// </summary>
        public static event Action<bool, int> SwitchHandsIk;

        public float movementX { get; set; }
        public float movementY { get; set; }
        public float movementZ { get; set; }

        private PlayerInfo _playerInfo;

        public CharacterController characterController { get; private set; }
        private Animator _cameraRootAnimator;

        public CharacterAnimatorController fullBodyAnimatorController { get; private set; }

        private Rigidbody _rb;

        public PlayerController playerController { get; private set; }
        public PlayerState playerState { get; private set; }

        private Tween _crouchTween;

        private void Awake()
        {
            // audioSource must be set in the Inspector; turning off playOnAwake keeps it silent
            // until PlayRandomAudioClip plays a clip.
            audioSource.playOnAwake = false;

            _horizontalCamera = GetComponent<MouseLook>();
        }

        #region MonoBehaviour Callbacks

        private void OnEnable()
        {
        }

        private void Update()
        {
            if (!_isInitialize)
            {
                return;
            }

            // In network play only the owner's copy reads input and moves; other copies are moved
            // by the network.
            if (NetworkMainController.IsPlayingNet)
            {
                if (!playerController.PhotonView.IsMine)
                {
                    return;
                }
            }

            if (playerState.IsAlive)
            {
                OnGroundMove();
                OnJump();

                OnDash();

                OnCrouch();

                SetAxisInput();
            }
            

            // These run even when the player is dead, so a dead player still falls and finishes
            // any dash.
            UpdateDashCooldown();

            OnAirMove();

            OnBakeMovement();
        }
        #endregion

        /// <summary>
        /// Must run before Update does anything. The flag is set last so a partial setup never
        /// runs.
        /// </summary>
        public void Initialize()
        {
            characterController = GetComponent<CharacterController>();
            playerController = GetComponent<PlayerController>();
            playerState = GetComponent<PlayerState>();
            _playerInfo = GetComponent<PlayerInfo>();
            _cameraRootAnimator = cameraRoot.GetComponent<Animator>();
            // Relies on the local PlayerInfo's Awake having created its
            // CharacterAnimatorController.
            fullBodyAnimatorController = NetworkGameController.LocalPlayerInfo.CharacterAnimatorController;
            _rb = GetComponent<Rigidbody>();

            _jumpMinimizeTimer = jumpMinimizeTimer;

            defaultCameraHeight = cameraRoot.transform.localPosition.y;

            defaultHeight = characterController.height;
            defaultRadius = characterController.radius;

            _isInitialize = true;
        }

        public void OnDie()
        {
        }

        public void OnResurrect()
        {
        }

        private void OnResurrectEnd()
        {
        }

        #region Character State Implementations
        #region GROUND

        private void OnGroundMove()
        {
            // GetAxis returns smoothed values, so speed and animation ease in. OnAirMove uses raw
            // axes for its jump and dash test.
            var horizontal = Input.GetAxis("Horizontal");
            var vertical = Input.GetAxis("Vertical");

            fullBodyAnimatorController.SetHorizontalMovement(horizontal);
            fullBodyAnimatorController.SetVerticalMovement(vertical);

            // Sprinting disables hands IK. Sprint speed applies with input in any direction;
            // without input the player stands. Every branch raises SwitchHandsIk each frame;
            // PlayerInfo drops repeated values.
            if (!isCrouching && Input.GetButton("Sprint") && (horizontal != 0f || vertical != 0f))
            {
                SwitchHandsIk?.Invoke(false, NetworkMainController.IsPlayingNet ? playerController.PhotonView.Owner.ActorNumber : -1);

                PlayRandomAudioClip(sprintClips);
                if (horizontal != 0 || vertical != 0)
                {
                    currentMoveSpeed = sprintSpeed;
                }
            }
            else if (horizontal != 0f || vertical != 0f)
            {
                SwitchHandsIk?.Invoke(true, NetworkMainController.IsPlayingNet ? playerController.PhotonView.Owner.ActorNumber : -1);

                if (isCrouching)
                {
                    PlayRandomAudioClip(crouchClips);
                    currentMoveSpeed = crouchSpeed;
                }
                else
                {
                    PlayRandomAudioClip(walkClips);
                    currentMoveSpeed = walkSpeed;
                }
            }
            else
            {
                SwitchHandsIk?.Invoke(true, NetworkMainController.IsPlayingNet ? playerController.PhotonView.Owner.ActorNumber : -1);

                currentMoveSpeed = 0f;
            }

            fullBodyAnimatorController.SetMoveSpeed(currentMoveSpeed);

            // Sideways and backward movement use walkSpeed, while forward uses the smoothed speed.
            // For example, a vertical input of -1 gives movementZ = -4 with the default walkSpeed.
            movementX = horizontal * walkSpeed;
            movementZ = vertical > 0 ? vertical * currentMoveSpeed : vertical * walkSpeed;
        }

        #endregion
        #region AIR

        /// <summary>
        /// Skipped during the jump crouch, so neither gravity nor a landing reset touches movementY
        /// then.
        /// </summary>
        private void OnAirMove()
        {
            if (isJump)
            {
                return;
            }

            if (_isGrounded)
            {
                float deltaHeight = 3.0f;
                float fallDistance = _heightAfterJump - _heightBeforeJump;
                if (fallDistance > deltaHeight)
                {
                    _heightBeforeJump = 0.0f;
                    _heightAfterJump = 0.0f;
                }

                float horizontal = Input.GetAxisRaw("Horizontal");
                float vertical = Input.GetAxisRaw("Vertical");

                // Jump with direction input and a ready cooldown starts a dash, and with direction
                // but cooldown running it does nothing. Jump with no input starts the jump.
                if (Input.GetButtonDown("Jump"))
                {
                    if(horizontal != 0 || vertical != 0)
                    {
                        if(_dashCooldownTimer <= 0)
                        {
                            // Input is clamped to unit length before scaling. For example, (1, 0,
                            // 1) has length 1.41 and becomes about (0.71, 0, 0.71) times
                            // _dashForce, then is turned into world space.
                            _dashVector = transform.TransformVector(Vector3.ClampMagnitude(new Vector3(horizontal, 0, vertical), 1) * _dashForce);
                            _dashCooldownTimer = _dashCooldown;
                            _dashTimer = _dashTime;
                            _isDashing = true;
                            // Returning skips the landing reset and the jump animator bool for
                            // this frame.
                            return;
                        }
                    }
                    else
                    {
                        // Jump alone: OnJump crouches for jumpMinimizeTimer, then pushes up.
                        isJump = true;
                        _defaultCameraRotationY = cameraRoot.RotationY;
                        _heightBeforeJump = transform.position.y;
                        fullBodyAnimatorController.SetBool(CharacterAnimatorController.JUMP, true);
                        return;
                    }
                }

                // Landing ends the fall.
                if (characterController.isGrounded && movementY < 0)
                {
                    movementY = 0;
                }

                fullBodyAnimatorController.SetBool(CharacterAnimatorController.JUMP, false);
            }
            else
            {
                // Records only the first airborne height, since it stays nonzero until cleared.
                if (_heightAfterJump == 0)
                {
                    _heightAfterJump = transform.position.y;
                }
                // Gravity builds up in movementY every airborne frame, until the landing.
                movementY += Physics.gravity.y * fallingSpeed * Time.deltaTime;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// The dash moves the controller directly; OnBakeMovement skips its own Move during that
        /// time.
        /// </summary>
        private void OnDash()
        {
            if (_isDashing)
            {
                characterController.Move(_dashVector * Time.deltaTime);
            }
        }

        private void UpdateDashCooldown()
        {
            // The clamp keeps the cooldown from going below 0, so DashPart stays at most 1.
            _dashCooldownTimer = Mathf.Clamp(_dashCooldownTimer - Time.deltaTime, 0, _dashCooldown);

            if (_isDashing)
            {
                _dashTimer -= Time.deltaTime;
                if(_dashTimer <= 0)
                {
                    _isDashing = false; 
                }
            }
        }

        /// <summary>
        /// movementX and movementZ are local to the player and are turned into world space before
        /// the speed limit is applied.
        /// </summary>
        private void OnBakeMovement()
        {
            movement = new Vector3(movementX, 0, movementZ);

            movement = transform.TransformVector(movement);

            // Limits the horizontal speed; for example a walking diagonal of (4, 0, 4), with
            // length 5.66, is cut to length 4. The vertical part is set after the clamp, so
            // gravity and jumps are not limited.
            movement = Vector3.ClampMagnitude(movement, currentMoveSpeed);
            movement.y = movementY;
            // Move takes a displacement, so the velocity is scaled by the frame time.
            movement *= Time.deltaTime;

            if (!_isDashing)
            {
                characterController.Move(movement);
            }
        }

        #region Utils

        private void OnCrouch()
        {
        }

        /// <summary>
        /// Two phases. While isJump holds, the player shrinks and camera and arms tilt until the
        /// timer runs out, then take-off sets movementY. While jumpEnd is false, the tilt is
        /// undone.
        /// </summary>
        private void OnJump()
        {
            if(isJump)
            {
                // Shrinks by one tenth only while the scale is exactly one, so this happens on the
                // first crouch frame only.
                if(transform.localScale == Vector3.one)
                {
                    transform.localScale -= transform.localScale / 10f;
                }

                // The tilt is spread over the crouch time; for example 4 degrees over 0.2 s is 20
                // degrees per second, or 0.4 in a 0.02 s frame.
                var angle = (deltaAngleXOnJump / jumpMinimizeTimer) * Time.deltaTime;

                cameraRoot.RotationY += angle;

                playerController.CurrentWeapon.FullBodyAnimatorController.ArmsAnimator.transform.Rotate(angle, 0, 0);

                _jumpMinimizeTimer -= Time.deltaTime;

                if (_jumpMinimizeTimer <= 0)
                {
                    isJump = false;
                    jumpEnd = false;
                    _jumpMinimizeTimer = jumpMinimizeTimer;

                    transform.localScale = Vector3.one;

                    cameraRoot.RotationY = _defaultCameraRotationY;

                    movementY = jumpForce;
                }
            }
            else
            {
                // The camera is lerped back with the per-frame angle as its factor, while the arms
                // rotate back by the same step.
                if(!jumpEnd)
                {
                    var angle = (deltaAngleXOnJump / jumpMinimizeTimer) * Time.deltaTime;

                    cameraRoot.RotationY = Mathf.Lerp(cameraRoot.RotationY, _defaultCameraRotationY, angle);

                    var arms = playerController.CurrentWeapon.FullBodyAnimatorController.ArmsAnimator.transform;
                    arms.Rotate(-angle, 0, 0);

                    _jumpMinimizeTimer -= Time.deltaTime;

                    // Euler angles wrap into [0, 360), so once the arms rotate just past zero they
                    // read about 355 to 360. They are then snapped to zero.
                    if (_jumpMinimizeTimer <= 0 && arms.localEulerAngles.x >= 355)
                    {
                        arms.localEulerAngles = Vector3.zero;
                        jumpEnd = true;

                        _jumpMinimizeTimer = jumpMinimizeTimer;
                    }
                }
            }
        }

        /// <summary>
        /// Each clip array passed in must be non-empty, or this throws. When waiting, a clip still
        /// playing is not interrupted, so footsteps don't restart every frame.
        /// </summary>
        private void PlayRandomAudioClip(AudioClip[] clips, bool waiting = true)
        {
            if (clips.Length == 0)
            {
                throw new ArgumentNullException();
            }

            if (waiting)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.clip = clips.GetRandomElement();
                    audioSource.Play();
                }
            }
            else
            {
                audioSource.clip = clips.GetRandomElement();
                audioSource.Play();
            }
        }

        
        private void SetAxisInput()
        {
            // Copies the camera's rotation delta straight into the backing field, so the smoothing
            // in currentDeltaRotationY's setter is not applied here.
            _deltaRotationY = _horizontalCamera.deltaRotationX;

            fullBodyAnimatorController.SetAxisY(cameraRoot.RotationY);
            fullBodyAnimatorController.SetAxisX(currentDeltaRotationY);
        }

        #endregion
    }
}
