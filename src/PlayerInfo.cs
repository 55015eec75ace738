/*
 * Sets up one player's character rig for a first- or third-person view and keeps its active weapon
 * and hand IK in step across the network. Awake picks the view by ownership, then subscribes to
 * static events from PlayerController, PlayerMovement, PlayerState and NetworkMainController, and
 * to an animation-event component. Because the events are static, every instance hears every
 * player's events and filters them by actor number or ownership. A local weapon change shows the
 * weapon, starts a 0.75 s delay before hand IK may be re-enabled, and broadcasts a Photon event;
 * the handler then shows the weapon on the matching copy and binds AimIK to it. Hand-IK toggles
 * are broadcast as [flag, actor] pairs, and only remote copies of that actor apply them by
 * tweening IK weights.
 */
using UnityEngine;
using Photon.Pun;
using RootMotion.FinalIK;
using System;
using RootMotion.Demos;
using DG.Tweening;
using System.Collections.Generic;

namespace Solrovik
{
    public sealed class PlayerInfo : MonoBehaviour
    {
        /// <summary>
        /// Holds the Animator, AimIK, LimbIK and SecondHandOnGun components read by
        /// InitializeFinalIKComponents; it is activated only through SetCurrentSkinEnable.
        /// </summary>
        [Header("Skin")]
        [SerializeField] private GameObject _charModel;

        /// <summary>
        /// Body meshes are hidden for the owner's first-person view and shown on everyone else's
        /// copy.
        /// </summary>
        [Header("Mesh")]
        [SerializeField] private GameObject[] _charMeshes;

        [Header("Avatar Image")]
        [SerializeField] private Sprite _charAvatar;

        /// <summary>
        /// These three cameras are enabled only for the owner, or for every player when offline.
        /// The arms Animator is found under the weapon camera.
        /// </summary>
        [Header("Hands")]
        [SerializeField] private GameObject _localWeaponCamera;
        [SerializeField] private GameObject _localMainCamera;
        [SerializeField] private GameObject _localBloodCamera;

        [Header("Weapons containers")]
        [SerializeField] private GameObject _charWeaponContainer;

        /// <summary>
        /// Indexed by weapon index; after a switch exactly one entry is active.
        /// </summary>
        [Header("Weapons")]
        [SerializeField] private GameObject[] _charWeapons;

        [Header("AimTarget")]
        [SerializeField] private Transform _aimTarget;
        [SerializeField] private Transform _weaponAimTarget;
        [SerializeField] private Transform _frontAimTargetOffset;
        [SerializeField] private Transform _rightAimTargetOffset;

        [SerializeField] private bool _isTall;

        private CharacterAnimatorController _characterAnimatorController;
        private Animator _armsAnimator;
        private Animator _fullBodyAnimator;
        private PhotonView _photonView;
        private PlayerController _playerController;
        private WeaponInfoContainer _weaponInfoContainer;

        private AimIK _aimIk;
        private LimbIK _limbIK;
        private SecondHandOnGun _secondHandOnGun;

        /// <summary>
        /// Weapon indices whose weapon aim target goes to the right offset; every other index uses
        /// the front offset.
        /// </summary>
        private List<int> _weaponIndexList = new List<int>() { 1, 6, 7, 8, 9, 10, 11 };

        private AnimationEventBehaviour _animatorEvents;
        private Tween _tween;
        /// <summary>
        /// Stays false until the first weapon switch's 0.75 s delay ends, and goes false again on
        /// every switch, so hand-IK toggles are ignored during that window.
        /// </summary>
        private bool _canChange = false;
        /// <summary>
        /// Last sent or received IK values; repeated equal values are dropped, since PlayerMovement
        /// raises its IK event every frame.
        /// </summary>
        private bool _switchHandsByWeaponLastValue = false;
        private bool _switchHandsLastValue = false;

        public Animator ArmsAnimator { get { return _armsAnimator; } }
        public Animator FullBodyAnimator { get { return _fullBodyAnimator; } }
        public CharacterAnimatorController CharacterAnimatorController { get { return _characterAnimatorController; } }
        public Sprite CharacterAvatar { get { return _charAvatar; } }
        public GameObject WeaponContainer { get { return _charWeaponContainer; } }

        public GameObject[] Weapons { get { return _charWeapons; } }

        public GameObject CurrentWeapon { get; private set; }
        public WeaponParticleBehavior CurrentWeaponParticles { get; private set; }

        public bool IsTall { get { return _isTall; } }

        private void Awake()
        {
            // All looked up on the root, so this component can sit on a child of the player
            // object.
            _photonView = transform.root.GetComponent<PhotonView>();
            _playerController = transform.root.GetComponent<PlayerController>();
            _weaponInfoContainer = transform.root.GetComponent<WeaponInfoContainer>();
            var animationEvents = transform.root.GetComponentsInChildren<AnimationEventBehaviour>(true);
            // Needs at least one AnimationEventBehaviour under the root, and a second one whenever
            // the first is not calling events; the one that calls events is used.
            _animatorEvents = animationEvents[0].IsCallingEvents ? animationEvents[0] : animationEvents[1];
            InitializeFinalIKComponents();

            // Owner, or any player offline: first-person, with cameras on and own body meshes and
            // third-person weapon container hidden. Remote copies get the reverse.
            if (_photonView.IsMine || !NetworkMainController.IsPlayingNet)
            {
                SetCurrentSkinEnable();

                _localWeaponCamera.SetActive(true);
                _localBloodCamera.SetActive(true);
                _localMainCamera.SetActive(true);

                SetBodyMeshesVidibility(false);
                _charWeaponContainer.SetActive(false);
            }
            else
            {
                _localBloodCamera.SetActive(false);
                _localMainCamera.SetActive(false);
                _localWeaponCamera.SetActive(false);
                SetBodyMeshesVidibility(true);
                _charWeaponContainer.SetActive(true);
            }

            // Every PlayerInfo in the scene subscribes, so each handler must check whether the
            // event concerns this player.
            PlayerController.ChangeWeapon += SetWeaponByIndex;
            PlayerController.OnChangeWeapon += OnSetWeaponByIndex;
            PlayerController.OnSetSkin += SetCharSkin;
            PlayerController.OnSetAimTargetPosition += SetAimTargetPosition;

            PlayerMovement.SwitchHandsIk += SwitchHandsIK;
            PlayerState.SwitchHandsIk += SwitchHandsIK;

            _animatorEvents.OnReloadStart += OnReloadCurrentWeaponStart;
            _animatorEvents.OnReloadEnd += OnReloadCurrentWeaponEnd;

            NetworkMainController.PlayerSetIKValue += OnSwitchHandsIK;
            NetworkMainController.PlayerSetIKValueByWeapon += OnSwitchHandsIKByWeapon;
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            // Killing the pending delay stops its callback running on a destroyed object; the
            // static events are unsubscribed so they stop calling into this instance.
            if (_tween != null)
            {
                _tween.Kill();
            }

            PlayerController.ChangeWeapon -= SetWeaponByIndex;
            PlayerController.OnChangeWeapon -= OnSetWeaponByIndex;
            PlayerController.OnSetSkin -= SetCharSkin;
            PlayerController.OnSetAimTargetPosition -= SetAimTargetPosition;

            PlayerMovement.SwitchHandsIk -= SwitchHandsIK;
            PlayerState.SwitchHandsIk -= SwitchHandsIK;

            _animatorEvents.OnReloadStart -= OnReloadCurrentWeaponStart;
            _animatorEvents.OnReloadEnd -= OnReloadCurrentWeaponEnd;

            NetworkMainController.PlayerSetIKValue -= OnSwitchHandsIK;
            NetworkMainController.PlayerSetIKValueByWeapon -= OnSwitchHandsIKByWeapon;
        }

        /// <summary>
        /// SetCharSkin runs this again so the components are re-read from _charModel.
        /// </summary>
        private void InitializeFinalIKComponents()
        {
            _armsAnimator = _localWeaponCamera.GetComponentInChildren<Animator>();
            _fullBodyAnimator = _charModel.GetComponent<Animator>();

            _aimIk = _charModel.GetComponent<AimIK>();
            _limbIK = _charModel.GetComponent<LimbIK>();
            _secondHandOnGun = _charModel.GetComponent<SecondHandOnGun>();
        }

        private void SetCurrentSkinEnable()
        {
            // Each call builds a new controller that replaces any earlier one.
            _characterAnimatorController = new CharacterAnimatorController(_armsAnimator, _fullBodyAnimator);
            _charModel.SetActive(true);
        }

        private void SetBodyMeshesVidibility(bool isVisible)
        {
            foreach (var mesh in _charMeshes)
            {
                mesh.SetActive(isVisible);
            }
        }

        private void SetWeaponByIndex(int index)
        {
            // Only the owner acts here; every copy, this one included, then updates through
            // OnSetWeaponByIndex when the event arrives.
            if (!_photonView.IsMine)
            {
                return;
            }

            // Killing the old delay restarts the 0.75 s window on rapid switches, so only the last
            // switch re-enables hand IK.
            if(_tween != null)
            {
                _tween.Kill();
            }

            // On the very first switch this call returns early, because the last value is already
            // false; after 0.75 s the callback sets _canChange and the call with true broadcasts.
            SwitchHandsIKByWeapon(false);
            _canChange = false;
            _tween = DOVirtual.DelayedCall(0.75f, () => {
                _canChange = true;
                SwitchHandsIKByWeapon(true);
            });

            foreach (var weapon in _charWeapons)
            {
                weapon.SetActive(false);
            }

            // index must be a valid slot of _charWeapons.
            _charWeapons[index].SetActive(true);
            _characterAnimatorController.SetWeapon(index);

            // For example index 6 is in the list and uses the right offset; index 2 uses the front
            // offset.
            _weaponAimTarget.position = _weaponIndexList.Contains(index) ? _rightAimTargetOffset.position : _frontAimTargetOffset.position;

            // Payload order is [player view ID, weapon index].
            var eventData = new int[]
            {
                /*player*/ NetworkGameController.LocalPlayerPhotonViewID,
                /*weapon*/ index
            };

            NetDebug.Log(string.Format("Calling player weapon change event with id {0} and weapon index {1}", eventData[0], eventData[1]));

            NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_WEAPON_CHANGE_EVENT_CODE, eventData);
        }

        private void OnSetWeaponByIndex(int actorNumber, int index)
        {
            // Events for other players are ignored, and an index outside _charWeapons is dropped.
            if (actorNumber == _photonView.Owner.ActorNumber)
            {
                if (index < 0 || index >= _charWeapons.Length)
                {
                    return;
                }

                foreach (var weapon in _charWeapons)
                {
                    weapon.SetActive(false);
                }

                if (_tween != null)
                {
                    _tween.Kill();
                }

                SwitchHandsIKByWeapon(false, actorNumber);
                _canChange = false;
                _tween = DOVirtual.DelayedCall(0.75f, () => {
                    _canChange = true;
                    SwitchHandsIKByWeapon(true, actorNumber);
                });
                
                _charWeapons[index].SetActive(true);
                CurrentWeapon = _charWeapons[index];
                // The controller's weapon data comes from the container by the same index.
                _playerController.CurrentWeapon = _weaponInfoContainer.GetWeaponByIndex(index);
                CurrentWeaponParticles = CurrentWeapon.GetComponent<WeaponParticleBehavior>();
                // Remote copies get no controller in Awake, so one is created here on first use.
                if (_characterAnimatorController == null)
                {
                    _characterAnimatorController = new CharacterAnimatorController(_armsAnimator, _fullBodyAnimator);
                }
                _characterAnimatorController.SetWeapon(index);
                // AimIK aims from the weapon's transform from now on.
                _aimIk.solver.transform = CurrentWeapon.transform;
            }
        }

        private void SetCharSkin(int actorNumber, int skinId)
        {
            // Unlike Awake, this shows the full body and weapon container on whichever copy
            // matches, the owner's included.
            if (actorNumber == _photonView.Owner.ActorNumber)
            {
                InitializeFinalIKComponents();
                SetCurrentSkinEnable();
                SetBodyMeshesVidibility(true);
                _charWeaponContainer.SetActive(true);
            }
        }

        private void SetAimTargetPosition(Vector3 position)
        {
            // In network play only the owner moves the aim target; offline it always moves. A
            // missing aim target is skipped.
            if (NetworkMainController.IsPlayingNet && !_photonView.IsMine)
            {
                return;
            }

            if (_aimTarget != null)
            {
                _aimTarget.position = position;
            }
        }

        private void SwitchHandsIK(bool isEnable, int actorNumber = -1)
        {
            // Returns on repeated values, then while _canChange is false.
            if(_switchHandsLastValue == isEnable)
            {
                return;
            }

            // player can be not initialized
            if(!_canChange)
            {
                return;
            }

            // Only the owner records and broadcasts. Remote copies take the value from
            // OnSwitchHandsIK.
            if (_photonView.IsMine)
            {
                _switchHandsLastValue = isEnable;

                var eventDataIK = new int[]
                {
                    /*isEnable*/ isEnable ? 1 : 0,
                    /*actorNumber*/ _photonView.Owner.ActorNumber
                };

                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_SET_HANDS_IK_VALUE, eventDataIK);
            }
        }

        private void OnSwitchHandsIK(int[] eventData)
        {
            if (eventData == null || eventData.Length < 2)
            {
                return;
            }

            // Only the non-owned copy of the sending actor applies the value; any nonzero flag
            // enables IK.
            if (eventData[1] == _photonView.Owner.ActorNumber && !_photonView.IsMine)
            {
                var isEnable = eventData[0] == 0 ? false : true;
                _switchHandsLastValue = isEnable;
                SetIK(isEnable);
            }
        }

        private void SwitchHandsIKByWeapon(bool isEnable, int actorNumber = -1)
        {
            // Works like SwitchHandsIK, but the broadcast goes out whether or not this view is
            // owned; only the owner records the last value.
            if(_switchHandsByWeaponLastValue == isEnable)
            {
                return;
            }

            // player can be not initialized
            if (!_canChange)
            {
                return;
            }

            if (_photonView.IsMine)
            {
                _switchHandsByWeaponLastValue = isEnable;
            }

            var eventDataIK = new int[]
            {
                    /*isEnable*/ isEnable ? 1 : 0,
                    /*actorNumber*/ _photonView.Owner.ActorNumber
            };

            NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_SET_HANDS_IK_VALUE_BY_WEAPON, eventDataIK);
        }

        private void OnSwitchHandsIKByWeapon(int[] eventData)
        {
            if (eventData == null || eventData.Length < 2)
            {
                return;
            }

            // Same filter as OnSwitchHandsIK: only the non-owned copy of that actor applies the
            // value.
            if (eventData[1] == _photonView.Owner.ActorNumber && !_photonView.IsMine)
            {
                var isEnable = eventData[0] == 0 ? false : true;
                _switchHandsByWeaponLastValue = isEnable;
                SetIK(isEnable);
            }
        }

        /// <summary>
        /// Disabling fades the weights from 1 to 0 over 0.5 s, and enabling fades from 0 to 1 over
        /// 1 s. The components' enabled flags change at once, not at the end of the fade.
        /// </summary>
        private void SetIK(bool isEnable)
        {
            if(!isEnable)
            {
                SetIKWeight(1f, 0f, 0.5f);
            }
            else
            {
                SetIKWeight(0f, 1f, 1f);
            }

            _aimIk.enabled = isEnable;
            _limbIK.enabled = isEnable;
            _secondHandOnGun.enabled = isEnable;
        }

        /// <summary>
        /// A reload lowers the IK weight to 0.1 over 1 s, and its end raises it back to 1.
        /// </summary>
        private void OnReloadCurrentWeaponStart()
        {
            SetIKWeight(1f, 0.1f, 1f);
        }

        private void OnReloadCurrentWeaponEnd()
        {
            SetIKWeight(0.1f, 1f, 1f);
        }

        /// <summary>
        /// Each update writes the same value to both the AimIK and LimbIK position weights. Every
        /// call starts its own tween, which is not stored.
        /// </summary>
        private void SetIKWeight(float from, float to, float duration)
        {
            DOVirtual.Float(from, to, duration, (value) => {
                _aimIk.solver.IKPositionWeight = value;
                _limbIK.solver.IKPositionWeight = value;
            });
        }
    }
}
