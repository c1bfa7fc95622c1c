/*
 * Turns a 2D box trigger into an interaction area. When a collider enters and interaction input is
 * not globally disabled, it shows the icon, raises the input manager's area-active flag and
 * notifies subscribers with the entering collider. The component keeps itself disabled except
 * while a collider is inside, so Update runs only then, re-checking the global flag each frame.
 * Activation and deactivation are guarded by mIsActive, so subscribers get one call per change
 * rather than one per frame.
 */
using UnityEngine;

namespace Storybook
{
    public class EnteringAreaBehaviour : MonoBehaviour
    {
        public InteractionIcon interactionIcon;

        private BoxCollider2D mCollider;
        private bool mInited;
        private bool mIsActive;
        private Collider2D mActivatingCollider;
        [HideInInspector]
        public delegate void OnEnter(bool entered, Collider2D collider);
        private event OnEnter EnterEvent;

        public void Awake() {
            mCollider = GetComponent<BoxCollider2D>();
            if (mCollider == null)
            {
                Debug.LogError("Collider not found!");
                enabled = false;
            }
        }

        public void Start() {
            Init();
        }

        public void OnDestroy() {
            interactionIcon.Shutdown();
        }

        public void DisableGameObject() {
            interactionIcon.Hide();
            mCollider.enabled = false;
        }

        /// <summary>
        /// May run before Start, so it initializes first; Init also disables the component, leaving
        /// Update off until a collider enters.
        /// </summary>
        public void EnableGameObject() {
            if (!mInited)
                Init();
            mCollider.enabled = true;
        }

        public void SetupSize(Vector2 min, Vector2 max) {
            if (!mInited)
                Init();
            // Only the size is set, from the extent: min (1, 2) and max (4, 3) give (3, 1). The
            // collider's offset is untouched.
            mCollider.size = new Vector2(max.x - min.x, max.y - min.y);
        }

        public void SetupIconOffset(Vector2 offset) {
            interactionIcon.SetupOffset(offset);
        }

        public void RegisterOnEnterChange(OnEnter onEnterChange) {
            EnterEvent += onEnterChange;
        }

        public void UnregisterOnEnterChange(OnEnter onEnterChange) {
            EnterEvent -= onEnterChange;
        }
        
        public void Update()
        {
            if (!Brigade.BrigadeInputManager.InteractionDisabled)
            {
                ActivateInteractionArea(mActivatingCollider);
            }
            else
            {
                DeactivateInteractionArea();
            }
        }

        /// <summary>
        /// Unity still sends trigger messages to a disabled component, which is how this turns
        /// Update back on. While interaction is disabled, the collider is only remembered so that
        /// Update can activate the area later.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!Brigade.BrigadeInputManager.InteractionDisabled)
            {
                mActivatingCollider = other;
                ActivateInteractionArea(other);
            }
            else
            {
                mActivatingCollider = other;
            }

            enabled = true;
        }

        /// <summary>
        /// An exit clears the area and stops Update.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            enabled = false;
            mActivatingCollider = null;
            DeactivateInteractionArea();
        }

        private void Init() {
            if (!mInited) {
                interactionIcon.Init();
                mInited = true;
                enabled = false;
            }
        }

        private void ActivateInteractionArea(Collider2D collider) {
            if (!mIsActive) {
                interactionIcon.ShowInteractionIcon();
                Brigade.BrigadeInputManager.InteractionAreaActive = true;
                if (EnterEvent != null)
                    EnterEvent(true, collider);
                mIsActive = true;
            }
        }

        private void DeactivateInteractionArea() {
            if (mIsActive) {
                interactionIcon.Hide();
                BrigadeInputManager inputManager = Brigade.BrigadeInputManager;
                if (inputManager != null) {
                    inputManager.InteractionAreaActive = false;
                }
                if (EnterEvent != null)
                    EnterEvent(false, null);
                mIsActive = false;
            }
        }

        /// <summary>
        /// Also runs when the component is disabled, so the area is hidden and subscribers are
        /// notified before the icon's own disable handling.
        /// </summary>
        private void OnDisable() {
            enabled = false;
            mActivatingCollider = null;
            DeactivateInteractionArea();
            interactionIcon.OnDisable();
        }
    }
}
