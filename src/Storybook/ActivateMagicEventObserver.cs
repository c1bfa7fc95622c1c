/*
 * PlayMaker action that, each time its state is entered, looks up the MagicBehavior on the target
 * GameObject via a cached reference and activates or deactivates that behavior's GameObserver
 * using activateEventObserver. The action finishes in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.Utils;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace Storybook
{
    [ActionCategory( "DTales/Platforms" )]
    [Tooltip( "Activate or deactivate a MagicBehavior GameEventObserver" )]
    public class ActivateMagicEventObserver : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent( typeof( MagicBehavior ) )]
        [Tooltip( "The GameObject with the MagicBehavior attached." )]
        public FsmOwnerDefault  magicGameObject;

        [Tooltip( "If checked activate the GameEventObserver on enter." )]
        public FsmBool          activateEventObserver;

        /// <summary>
        /// Both are handed to RefreshCache by reference and keep their values across state entries.
        /// </summary>
        protected GameObject    m_chachedGO;
        protected MagicBehavior m_behaviorComponent;


        public override void Reset()
        {
            base.Reset();

            magicGameObject         = null;
            // Unchecked by default, which makes entering the state deactivate the observer.
            activateEventObserver   = false;
        }

        public override void OnEnter()
        {
            UpdateEventObserver( activateEventObserver.Value );
            Finish();
        }

        private void UpdateEventObserver( bool activate )
        {
            GameObject go   = Fsm.GetOwnerDefaultTarget( magicGameObject );
            // When RefreshCache returns false the GameObserver is left as it is.
            if ( FsmActionCacheExtensionMethod.RefreshCache( this, go, ref m_chachedGO, ref m_behaviorComponent ) )
            {
                GameEventObserver.ActivateGameEventObserver( m_behaviorComponent.GameObserver, activate );
            }
        }
        
    } // ActivateMagicEventObserver
} // Storybook
