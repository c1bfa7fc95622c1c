/*
 * PlayMaker action that, on entering its state, resolves the target GameObject, fetches its
 * LinearPatternBehavior through a cached GameObject/component pair and switches that behavior's
 * GameObserver on or off according to activateEventObserver. It calls Finish straight away, so it
 * does its work once per state entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.Utils;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace Storybook
{
    [ActionCategory( "DTales/Platforms" )]
    [Tooltip( "Activate or deactivate a LinearPatternBehavior GameEventObserver" )]
    public class ActivateLinearEventObserver : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent( typeof( LinearPatternBehavior ) )]
        [Tooltip( "The GameObject with the LinearPatternBehavior attached." )]
        public FsmOwnerDefault  linearPatternGameObject;

        [Tooltip( "If checked activate the GameEventObserver on enter." )]
        public FsmBool          activateEventObserver;

        /// <summary>
        /// Passed by reference to RefreshCache, which can reassign both; they persist between
        /// entries of the state.
        /// </summary>
        protected GameObject            m_chachedGO;
        protected LinearPatternBehavior m_behaviorComponent;


        public override void Reset()
        {
            base.Reset();

            linearPatternGameObject         = null;
            // The default is false, so the action turns the observer off unless the box is
            // checked.
            activateEventObserver           = false;
        }

        public override void OnEnter()
        {
            UpdateEventObserver( activateEventObserver.Value );
            Finish();
        }

        private void UpdateEventObserver( bool activate )
        {
            GameObject go   = Fsm.GetOwnerDefaultTarget( linearPatternGameObject );
            // The observer is touched only when RefreshCache returns true; otherwise the entry
            // does nothing.
            if ( FsmActionCacheExtensionMethod.RefreshCache( this, go, ref m_chachedGO, ref m_behaviorComponent ) )
            {
                GameEventObserver.ActivateGameEventObserver( m_behaviorComponent.GameObserver, activate );
            }
        }
        
    } // ActivateLinearEventObserver
} // Storybook
