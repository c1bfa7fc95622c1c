/*
 * Runs an NPC's interaction area: a 2D trigger that, while a collider is inside and interaction
 * input is allowed, shows the interactable icon, sets BrigadeInputManager.InteractionAreaActive
 * and notifies subscribers. Init leaves the component disabled, and entering the trigger enables
 * it so Update can follow the global InteractionDisabled flag each frame until exit. mIsActive
 * keeps activation and deactivation to one call per transition, and mDisableGO stops icon updates
 * after DisableGameObject.
 */
using UnityEngine;

namespace Storybook
{
    public class NPCAreaBehaviour : MonoBehaviour
    {
        public NPCHintIcon hintIcon;

        private BoxCollider2D mCollider = null;
        private bool          mInited = false;
        /// <summary>
        /// True between ActivateInteractionArea and DeactivateInteractionArea; blocks repeated icon
        /// changes and event calls.
        /// </summary>
        private bool          mIsActive = false;
        /// <summary>
        /// Kept so Update can activate with the same collider when interaction is re-enabled while
        /// it is still inside.
        /// </summary>
        private Collider2D    mActivatingCollider;
        private Npc.State     mState;
        /// <summary>
        /// While true, SetState and DeactivateInteractionArea leave the hint icon hidden.
        /// </summary>
        private bool          mDisableGO = false;

        [HideInInspector]
        public delegate void OnEnter( bool entered, Collider2D collider );
        private event OnEnter EnterEvent;

        // Use this for initialization
        public void Start()
        {
            Init();
        }

        public void DisableGameObject()
        {
            hintIcon.Hide();
            mDisableGO          = true;
            // With the collider off, trigger callbacks stop, so the area cannot activate until
            // EnableGameObject.
            mCollider.enabled   = false;
        }

        public void EnableGameObject()
        {
            // Called before Start has run, this fetches the collider so it can be enabled below.
            if ( mInited == false )
            {
                Init();
            }
            mDisableGO          = false;

            mCollider.enabled   = true;
        }

        public void RegisterOnEnterChange( OnEnter onEnterChange )
        {
            EnterEvent += onEnterChange;
        }
        public void UnregisterOnEnterChange( OnEnter onEnterChange )
        {
            EnterEvent -= onEnterChange;
        }

        public void SetState( Npc.State state )
        {
            mState = state;
            // The state is stored even while disabled, so a later deactivation shows the correct
            // icon.
            if ( mDisableGO == false )
            {
                hintIcon.ShowIcon( mState );
            }
        }

        void Init()
        {
            if ( mInited == false )
            {
                hintIcon.Init();

                mCollider = GetComponent<BoxCollider2D>();
                if ( mCollider == null )
                {
                    Debug.LogError( "Collider not found!" );
                    enabled = false;
                    return;
                }

                hintIcon.ShowIcon( mState );

                mInited = true;
                // Left disabled so Update runs only from trigger enter to exit.
                enabled = false;
            }            
        }

        void Update()
        {
            // Checked every frame, so toggling interaction while inside switches the area on and
            // off.
            if ( Brigade.BrigadeInputManager.InteractionDisabled == false )
            {
                ActivateInteractionArea( mActivatingCollider );
            }
            else if ( Brigade.BrigadeInputManager.InteractionDisabled == true )
            {
                DeactivateInteractionArea();
            }
        }

        void OnTriggerEnter2D( Collider2D other )
        {
            if ( Brigade.BrigadeInputManager.InteractionDisabled == false )
            {
                mActivatingCollider = other;
                ActivateInteractionArea( other );
            }
            else
            {
                // Remembered even when interaction is disabled, so Update can activate later.
                mActivatingCollider = other;
            }
            enabled = true;
        }

        void OnTriggerExit2D( Collider2D other )
        {
            enabled = false;
            mActivatingCollider = null;
            DeactivateInteractionArea();
        }

        void ActivateInteractionArea( Collider2D collider )
        {
            if ( mIsActive == false )
            {
                // Only the icon shows INTERACTABLE; mState is kept for restoring on deactivation.
                hintIcon.ShowIcon( Npc.State.INTERACTABLE );
                Brigade.BrigadeInputManager.InteractionAreaActive   = true;

                if ( EnterEvent != null )
                {
                    EnterEvent( true, collider );
                }
                mIsActive                                   = true;
            }
        }

        void DeactivateInteractionArea()
        {
            if ( mIsActive == true ) 
            {
                if( mDisableGO == false )
                {
                    // Restores the icon for the stored NPC state.
                    hintIcon.ShowIcon( mState );
                }
                Brigade.BrigadeInputManager.InteractionAreaActive   = false;

                if ( EnterEvent != null )
                {
                    // The collider is not passed on leaving.
                    EnterEvent( false, null );
                }
                mIsActive                                   = false;

            }
        }
    }
}
