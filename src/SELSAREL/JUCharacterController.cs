using LANSATIA;
using SELSAREL.InventorySystem;
using SELSAREL.UI;
using SELSAREL.WeaponSystem;
using UnityEngine;

namespace SELSAREL
{
    /// <summary>
    /// The third person character: walks on its move input, rolls, and holds the aim and firing
    /// state that abilities and menus read and switch off.
    /// </summary>
    [AddComponentMenu("JU TPS/Third Person System/JU Character Controller")]
    [DisallowMultipleComponent]
    public class JUCharacterController : MonoBehaviour
    {
        [Header("Movement")]
        public float Speed = 3f;

        [Header("Roll")]
        public float RollSpeed = 6f;
        public float RollDuration = 0.6f;

        [Header("States")]
        public bool UseDefaultControllerInput = true;
        public bool CanMove = true;
        public bool DisableAllMove;
        public bool IsAiming;
        public bool FiringMode;
        public bool FiringModeIK;
        public bool InverseKinematics = true;

        public Animator anim;

        private JUHealth characterHealth;
        private float horizontalInput;
        private float verticalInput;
        private float inputMagnitude;
        private float rollTimeLeft;
        private Vector3 rollDirection;

        /// <summary>
        /// True from the start of a roll until RollDuration has passed.
        /// </summary>
        public bool IsRolling { get; private set; }

        /// <summary>
        /// The JUHealth on this character, looked up on first use, so siblings may ask before
        /// this component's Awake.
        /// </summary>
        public JUHealth CharacterHealth
        {
            get
            {
                if (characterHealth == null)
                {
                    characterHealth = GetComponent<JUHealth>();
                }

                return characterHealth;
            }
        }

        private bool LocomotionAllowed => CanMove && !DisableAllMove && !IsDead;

        private bool IsDead => CharacterHealth != null && CharacterHealth.IsDead;

        private void Awake()
        {
            if (anim == null)
            {
                anim = GetComponentInChildren<Animator>();
            }
        }

        private void Update()
        {
            // A dead character neither moves, rolls nor fires.
            if (IsDead)
            {
                IsRolling = false;
                return;
            }

            if (UseDefaultControllerInput)
            {
                // An open menu or dialog takes the keys, so the character stands still.
                if (JUBlockingUIState.IsAnyOpen)
                {
                    SetMoveInput(0f, 0f, 0f);
                }
                else
                {
                    ReadDefaultInput();
                }
            }

            if (IsRolling)
            {
                UpdateRoll();
                return;
            }

            _Move(horizontalInput * inputMagnitude, verticalInput * inputMagnitude, false);
        }

        /// <summary>
        /// Keyboard and mouse input: W/A/S/D or the arrows move, Space rolls, the left mouse button
        /// fires, the right one aims and R reloads.
        /// </summary>
        private void ReadDefaultInput()
        {
            float horizontal = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1f : 0f)
                - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);
            float vertical = (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1f : 0f)
                - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1f : 0f);
            SetMoveInput(horizontal, vertical, 1f);

            if (Input.GetKeyDown(KeyCode.Space))
            {
                Roll();
            }

            DefaultUseOfAllItems(Input.GetMouseButton(0), Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), Input.GetKeyDown(KeyCode.R),
                Input.GetMouseButton(1), Input.GetMouseButtonDown(1), Input.GetMouseButtonUp(1));
        }

        /// <summary>
        /// Sets the move direction (horizontal, vertical) and its strength from 0 to 1 that the
        /// character follows from the next Update.
        /// </summary>
        public void SetMoveInput(float horizontal, float vertical, float magnitude)
        {
            horizontalInput = Mathf.Clamp(horizontal, -1f, 1f);
            verticalInput = Mathf.Clamp(vertical, -1f, 1f);
            inputMagnitude = Mathf.Clamp01(magnitude);
        }

        /// <summary>
        /// Moves the character one frame along (horizontal, vertical) on the ground plane.
        /// Refused while locomotion is disabled.
        /// </summary>
        public void _Move(float horizontal, float vertical, bool running)
        {
            var direction = new Vector3(horizontal, 0f, vertical);
            if (!LocomotionAllowed || direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            if (direction.sqrMagnitude > 1f)
            {
                direction = direction.normalized;
            }

            transform.position += direction * Speed * Time.deltaTime;
        }

        private void Roll()
        {
            if (IsRolling || !LocomotionAllowed)
            {
                return;
            }

            var moveDirection = new Vector3(horizontalInput, 0f, verticalInput);
            rollDirection = moveDirection.sqrMagnitude > 0.0001f ? moveDirection.normalized : transform.forward;
            rollTimeLeft = RollDuration;
            IsRolling = true;
        }

        private void UpdateRoll()
        {
            transform.position += rollDirection * RollSpeed * Time.deltaTime;
            rollTimeLeft -= Time.deltaTime;
            if (rollTimeLeft <= 0f)
            {
                IsRolling = false;
            }
        }

        /// <summary>
        /// Stops locomotion: CanMove goes off, DisableAllMove goes on when disableAllMove is set,
        /// and a roll stops. A duration above 0 switches it back on after that many seconds; 0
        /// waits for enableMove.
        /// </summary>
        public void DisableLocomotion(float duration, bool disableAllMove)
        {
            CanMove = false;
            if (disableAllMove)
            {
                DisableAllMove = true;
            }

            SetMoveInput(0f, 0f, 0f);
            IsRolling = false;
            CancelInvoke(nameof(enableMove));
            if (duration > 0f)
            {
                Invoke(nameof(enableMove), duration);
            }
        }

        public void enableMove()
        {
            CancelInvoke(nameof(enableMove));
            CanMove = true;
            DisableAllMove = false;
        }

        /// <summary>
        /// Drives the held items the way the player's buttons would: firing and aiming follow the
        /// held buttons, and the weapon in the right hand reloads or fires.
        /// </summary>
        public void DefaultUseOfAllItems(bool shot, bool shotDown, bool shotUp, bool reload, bool aim, bool aimDown, bool aimUp)
        {
            IsAiming = aim;
            FiringMode = shot || aim;

            JUInventory inventory = GetComponent<JUInventory>();
            Weapon weapon = inventory != null ? inventory.GetHandItem(inventory.CurrentRightHandItemID, false) as Weapon : null;
            if (weapon == null || IsDead)
            {
                return;
            }

            if (reload)
            {
                weapon.Reload();
            }
            else if (shot)
            {
                weapon.Shot();
            }
        }

        /// <summary>
        /// Equips the item with this switch ID in the right or left hand, through the character's
        /// inventory.
        /// </summary>
        public void SwitchToItem(int itemSwitchID, bool rightHand)
        {
            JUInventory inventory = GetComponent<JUInventory>();
            if (inventory != null) inventory.SwitchToItem(itemSwitchID, rightHand);
        }
    }
}
