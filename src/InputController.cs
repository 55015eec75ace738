/*
 * Polls Unity's legacy Input once per frame and turns it into events and properties. One-shot keys
 * raise parameterless events on the frame they go down. Held buttons and raw movement axes are
 * stored through private setters that raise events only when the value changes, so subscribers get
 * presses and releases rather than a call every frame. Smoothed axes and scroll are only stored as
 * properties. Number keys 1 to 4 report their held state per bot type through one shared event.
 */
using UnityEngine;

namespace Solrovik {
    public sealed class InputController : MonoBehaviour
    {
        #region Private fields

        /// <summary>
        /// These must match axis names defined in the project's Input Manager; Unity throws when
        /// GetAxis is given an undefined name.
        /// </summary>
        private const string HORIZONTAL_AXIS_NAME = "Horizontal";
        private const string VERTICAL_AXIS_NAME = "Vertical";
        private const string SCROLL_AXIS_NAME = "Mouse ScrollWheel";

        /// <summary>
        /// Raw axis values cut to int, so keyboard input gives -1, 0 or 1.
        /// </summary>
        private int _movementInputX;
        private int _movementInputY;

        private bool _isLeftMousePressed;
        private bool _isMiddleMousePressed;
        private bool _isRightMousePressed;
        private bool _isSprintPressed;
        private bool _isMoving;

        private bool _isFirstBotPressed;
        private bool _isSecondBotPressed;
        private bool _isThirdBotPressed;
        private bool _isFourthBotPressed;
        private bool _isFifthBotPressed;
        private bool _isSixthBotPressed;
        private bool _isSeventhBotPressed;

        #endregion

        #region Public events

        /// <summary>
        /// Raised with the bot type and true when its key goes down, and with false when it is
        /// released.
        /// </summary>
        public event System.Action<BotTypes, bool> BotBuyInputChanged;
        
        public event System.Action<bool> LeftMousePressed;
        public event System.Action<bool> MiddleMousePressed;
        public event System.Action<bool> RightMousePressed;
        public event System.Action<bool> SprintPressed;
        public event System.Action<bool> PlayerMoved;

        /// <summary>
        /// Fires together with SprintPressed but carries no value; handlers read IsSprintPressed,
        /// which is already updated.
        /// </summary>
        public event System.Action SprintButtonStateChanged;
        public event System.Action MovementInputXChanged;
        public event System.Action MovementInputYChanged;
        /// <summary>
        /// Fires after either axis-specific event, so it runs twice in a frame where both axes
        /// change.
        /// </summary>
        public event System.Action MovementInputChanged;

        public event System.Action FirstWeaponPressed;
        public event System.Action SecondWeaponPressed;

        public event System.Action ReloadPressed;
        public event System.Action RemoveWeaponPressed;
        public event System.Action SpacePressed;
        public event System.Action FlashlightPressed;
        public event System.Action StealthPressed;
        public event System.Action CancelPressed;

        /// <summary>
        /// Each fires once per key-down of Z, X or C respectively.
        /// </summary>
        public event System.Action AttackCommand;
        public event System.Action CaptureFlagCommand;
        public event System.Action FollowOwnerCommand;

        #endregion

        #region Public properties

        /// <summary>
        /// Updated every frame with no event, so consumers must poll them.
        /// </summary>
        public float MovementAxisX { get; private set; }
        public float MovementAxisY { get; private set; }
        public float ScrollAxis { get; private set; }
        public bool IsCursorEnabled { get; private set; }
        
        /// <summary>
        /// The new value is stored before the events fire, so handlers reading MovementInputX see
        /// the current value.
        /// </summary>
        public int MovementInputX
        {
            get
            {
                return _movementInputX;
            }
            private set
            {
                if (value != _movementInputX)
                {
                    _movementInputX = value;
                    MovementInputXChanged?.Invoke();
                    MovementInputChanged?.Invoke();
                }
            }
        }

        public int MovementInputY
        {
            get
            {
                return _movementInputY;
            }
            private set
            {
                if (value != _movementInputY)
                {
                    _movementInputY = value;
                    MovementInputYChanged?.Invoke();
                    MovementInputChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// The event receives true on press and false on release, once each.
        /// </summary>
        public bool IsLeftMousePressed
        {
            get
            {
                return _isLeftMousePressed;
            }
            private set
            {
                if (value != _isLeftMousePressed)
                {
                    _isLeftMousePressed = value;
                    LeftMousePressed?.Invoke(_isLeftMousePressed);
                }
            }
        }

        public bool IsMiddleMousePressed
        {
            get
            {
                return _isMiddleMousePressed;
            }
            private set
            {
                if (value != _isMiddleMousePressed)
                {
                    _isMiddleMousePressed = value;
                    MiddleMousePressed?.Invoke(_isMiddleMousePressed);
                }
            }
        }

        public bool IsRightMousePressed
        {
            get
            {
                return _isRightMousePressed;
            }
            private set
            {
                if (value != _isRightMousePressed)
                {
                    _isRightMousePressed = value;
                    RightMousePressed?.Invoke(_isRightMousePressed);
                }
            }
        }

        /// <summary>
        /// A change raises both the valued SprintPressed and the parameterless
        /// SprintButtonStateChanged.
        /// </summary>
        public bool IsSprintPressed
        {
            get
            {
                return _isSprintPressed;
            }
            private set
            {
                if (value != _isSprintPressed)
                {
                    _isSprintPressed = value;
                    SprintPressed?.Invoke(_isSprintPressed);
                    SprintButtonStateChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Derived from the raw axes; the event fires only on start and stop of movement.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return _isMoving;
            }
            private set
            {
                if (value != _isMoving)
                {
                    _isMoving = value;
                    PlayerMoved?.Invoke(_isMoving);
                }
            }
        }

        /// <summary>
        /// Fed by key 1 and reported as BotT1.
        /// </summary>
        public bool IsFirstBotPressed
        {
            get
            {
                return _isFirstBotPressed;
            }
            private set
            {
                if (value != _isFirstBotPressed)
                {
                    _isFirstBotPressed = value;
                    BotBuyInputChanged?.Invoke(BotTypes.BotT1, _isFirstBotPressed);
                }
            }
        }

        /// <summary>
        /// Fed by key 2 and reported as DroidT2.
        /// </summary>
        public bool IsThirdBotPressed
        {
            get
            {
                return _isThirdBotPressed;
            }
            private set
            {
                if (value != _isThirdBotPressed)
                {
                    _isThirdBotPressed = value;
                    BotBuyInputChanged?.Invoke(BotTypes.DroidT2, _isThirdBotPressed);
                }
            }
        }

        /// <summary>
        /// Fed by key 3 and reported as Juggernaut.
        /// </summary>
        public bool IsFourthBotPressed
        {
            get
            {
                return _isFourthBotPressed;
            }
            private set
            {
                if (value != _isFourthBotPressed)
                {
                    _isFourthBotPressed = value;
                    BotBuyInputChanged?.Invoke(BotTypes.Juggernaut, _isFourthBotPressed);
                }
            }
        }

        /// <summary>
        /// Fed by key 4 and reported as DroidR500.
        /// </summary>
        public bool IsFifthBotPressed
        {
            get
            {
                return _isFifthBotPressed;
            }
            private set
            {
                if (value != _isFifthBotPressed)
                {
                    _isFifthBotPressed = value;
                    BotBuyInputChanged?.Invoke(BotTypes.DroidR500, _isFifthBotPressed);
                }
            }
        }

        #endregion
        /// <summary>
        /// GetKeyDown is true only in the frame a key goes down, so polling has to run every frame.
        /// </summary>
        private void Update()
        {
            GetInput();
        }

        #region Private methods

        /// <summary>
        /// Events fire synchronously as each setter runs. A mouse or sprint handler therefore still
        /// reads the previous frame's axis properties, and MovementInputChanged handlers still read
        /// the previous IsMoving.
        /// </summary>
        private void GetInput()
        {
            if (Input.GetKeyDown(KeyCode.Z)) // follow command button
            {
                FollowOwnerCommand?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.X)) // attack command button
            {
                AttackCommand?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.C)) // enemy flag capture command button
            {
                CaptureFlagCommand?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.R)) // reload weapon button
            {
                ReloadPressed?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.Q)) // remove current weapon button
            {
                RemoveWeaponPressed?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.F)) // turn on flashlight button
            {
                FlashlightPressed?.Invoke();
            }

            if (Input.GetKeyDown(KeyCode.Space)) // jump button
            {
                SpacePressed?.Invoke();
            }

            // Raised on key-down only; holding Left Control does not repeat it.
            if (Input.GetKeyDown(KeyCode.LeftControl))
            {
                StealthPressed?.Invoke();
            }
            if (Input.GetKeyDown(KeyCode.Escape)) 
            {
                CancelPressed?.Invoke();
            }

            IsLeftMousePressed = Input.GetKey(KeyCode.Mouse0); // LMB
            IsMiddleMousePressed = Input.GetKey(KeyCode.Mouse2); // MMB
            IsRightMousePressed = Input.GetKey(KeyCode.Mouse1); // RMB

            IsSprintPressed = Input.GetKey(KeyCode.LeftShift);

            MovementAxisX = Input.GetAxis(HORIZONTAL_AXIS_NAME);
            MovementAxisY = Input.GetAxis(VERTICAL_AXIS_NAME);
            ScrollAxis = Input.GetAxis(SCROLL_AXIS_NAME);

            // GetAxisRaw skips smoothing. The cast truncates toward zero, so an analog value such
            // as 0.7 becomes 0 and counts as not moving.
            MovementInputX = (int)Input.GetAxisRaw(HORIZONTAL_AXIS_NAME);
            MovementInputY = (int)Input.GetAxisRaw(VERTICAL_AXIS_NAME);
            // Set after both axis setters, so it reflects this frame's raw input.
            IsMoving = MovementInputX != 0 || MovementInputY != 0;

            // Alpha1 to Alpha4 map in order to the first, third, fourth and fifth bot properties.
            IsFirstBotPressed = Input.GetKey(KeyCode.Alpha1);
            IsThirdBotPressed = Input.GetKey(KeyCode.Alpha2);
            IsFourthBotPressed = Input.GetKey(KeyCode.Alpha3);
            IsFifthBotPressed = Input.GetKey(KeyCode.Alpha4);
        }

        #endregion
    }
}
