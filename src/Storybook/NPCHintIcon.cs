/*
 * Shows one hint icon above an NPC according to its Npc.State, switching between icon Animators
 * with fade triggers. ShowIcon maps the state to an Animator (the interaction icon depends on the
 * current input device), fades out the previous one, activates the new icon's GameObject while
 * deactivating all others, and fades it in, playing a sound for interaction icons. Init must run
 * first so the optional sound component is found, and Hide fades the current icon out and forgets
 * it.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class NPCHintIcon
    {
        [Header( "Icons animator" )]
        [Tooltip( "Animator for ready icon" )]
        public Animator iconReady;
        [Tooltip( "Animator for keyboard interaction icon" )]
        public Animator iconInteractionKeyboard;
        [Tooltip( "Animator for PS4 interaction icon" )]
        public Animator iconInteractionPS4;
        [Tooltip( "Animator for XBOX interaction icon" )]
        public Animator iconInteractionXBOX;
        [Tooltip( "Animator for SWITCH interaction icon" )]
        public Animator iconInteractionSWITCH;
        [Tooltip( "Animator for quest icon" )]
        public Animator iconQuest;
        [Tooltip( "Animator for waiting icon" )]
        public Animator iconWaiting;
        [Tooltip( "Animator for accomplished icon" )]
        public Animator iconAccomplished;

        [Header( "Audio" )]
        public ObjectId HUDSoundComponentId;
        public ObjectId sfxButtonAppear;
        
        
        [Header( "Fade in Param" )]
        public ObjectId fadeInParam     = new ObjectId( "FadeIn", ObjectId.Usage.Animator );

        [Header( "Fade out Param" )]
        public ObjectId fadeOutParam    = new ObjectId( "FadeOut", ObjectId.Usage.Animator );

        private Animator m_activeIcon;
        private SoundComponent m_soundComponent;
        /// <summary>
        /// Set as a side effect of GetIcon and read by SetFadeInParam, so GetIcon must run before
        /// the fade-in.
        /// </summary>
        private bool m_interactionIcon = false;
        
        public void Init()
        {
            // Sound is optional: with an invalid id m_soundComponent stays null and SetFadeInParam
            // skips the sound.
            if ( !HUDSoundComponentId.IsInvalid() )
            {
                var HUDSoundGO = SceneReferenceSystem.Instance.Get( HUDSoundComponentId );
                m_soundComponent = HUDSoundGO.GetComponent<SoundComponent>();
            }
        }

        public void ShowIcon( Npc.State state )
        {
            Animator icon       = GetIcon( state );

            // Nothing happens when the state maps to the icon already shown, e.g. READY then
            // FINISHED both give iconReady.
            if ( m_activeIcon != icon )
            {
                // First icon, or first after Hide: there is nothing to fade out.
                if ( m_activeIcon == null )
                {
                    m_activeIcon    = icon;

                    ExclusiveActivate( m_activeIcon );
                    SetFadeInParam( m_activeIcon );
                }
                else
                {
                    // The old icon gets its fade-out trigger before ExclusiveActivate deactivates
                    // every GameObject except the new icon's.
                    SetFadeOutParam( m_activeIcon );

                    m_activeIcon    = icon;

                    ExclusiveActivate( m_activeIcon );
                    SetFadeInParam( m_activeIcon );
                }
            }
        }

        public void Hide()
        {
            if( m_activeIcon != null )
            {
                SetFadeOutParam( m_activeIcon );
                // Clearing it makes the next ShowIcon take the branch with no fade-out.
                m_activeIcon    = null;
            }            
        }

        private Animator GetIcon( Npc.State state )
        {
            Animator icon       = null;

            switch ( state )
            {
                case Npc.State.READY:
                    icon = iconReady;
					m_interactionIcon = false;
					break;
                case Npc.State.INTERACTABLE:
                {
                    // The device is read at the time of the call, so the icon reflects the input
                    // device current then.
                    switch ( InputReader.Instance.GetInputDeviceBehaviour() )
                    {
                        case InputDeviceBehaviour.KEYBOARD:
                            icon = iconInteractionKeyboard;
                            break;
                        case InputDeviceBehaviour.PS4:
                            icon = iconInteractionPS4;
                            break;
                        case InputDeviceBehaviour.XBOX:
                            icon = iconInteractionXBOX;
                            break;
                        case InputDeviceBehaviour.SWITCH:
                            icon = iconInteractionSWITCH;
                            break;
                        default:
                            Debug.LogError( "Case not handle yet." );
                            // Unknown devices fall back to the PS4 icon after logging.
                            icon = iconInteractionPS4;
                            break;
                    }
                    m_interactionIcon = true;
                }
					break;
                case Npc.State.QUEST:
                    icon = iconQuest;
					m_interactionIcon = false;
					break;
                case Npc.State.WAITING:
                    icon = iconWaiting;
					m_interactionIcon = false;
					break;
                case Npc.State.ACCOMPLISHED:
                    icon = iconAccomplished;
					m_interactionIcon = false;
					break;
				case Npc.State.FINISHED:
					icon = iconReady;
					m_interactionIcon = false;
					break;
				default:
                    // An unhandled state returns null and leaves m_interactionIcon as it was.
                    Debug.LogError( "Case not handled." );
                    break;
            }
            return icon;
        }

        private void SetFadeInParam( Animator icon )
        {
            // Both triggers are reset first, so a trigger still pending from an earlier call
            // cannot fire after this one.
            icon.ResetTrigger( fadeInParam );
            icon.ResetTrigger( fadeOutParam );
            icon.SetTrigger( fadeInParam );

            // Only interaction icons play sfxButtonAppear, and only if Init found a
            // SoundComponent.
            if ( m_interactionIcon && m_soundComponent )
            {
                m_soundComponent.Play( sfxButtonAppear );
            }
        }

        private void SetFadeOutParam( Animator icon )
        {
            icon.ResetTrigger( fadeInParam );
            icon.ResetTrigger( fadeOutParam );
            icon.SetTrigger( fadeOutParam );
        }

        private void ExclusiveActivate( Animator exclusiveIcon )
        {
            // Each icon slot other than the chosen one is turned off; the same Animator in two
            // slots is only kept on through the final call below.
            if ( exclusiveIcon != iconReady )
            {
                SetIconActive( iconReady, false );
            }

            if ( exclusiveIcon != iconInteractionKeyboard )
            {
                SetIconActive( iconInteractionKeyboard, false );
            }

            if ( exclusiveIcon != iconInteractionPS4 )
            {
                SetIconActive( iconInteractionPS4, false );
            }

            if ( exclusiveIcon != iconInteractionXBOX )
            {
                SetIconActive( iconInteractionXBOX, false );
            }

            if ( exclusiveIcon != iconInteractionSWITCH )
            {
                SetIconActive( iconInteractionSWITCH, false );
            }

            if ( exclusiveIcon != iconQuest )
            {
                SetIconActive( iconQuest, false );
            }

            if ( exclusiveIcon != iconWaiting )
            {
                SetIconActive( iconWaiting, false );
            }

            if ( exclusiveIcon != iconAccomplished )
            {
                SetIconActive( iconAccomplished, false );
            }

            // Runs last, so the chosen icon ends active; a null icon is skipped.
            SetIconActive( exclusiveIcon, true );
        }

        private void SetIconActive( Animator icon, bool active )
        {
            if ( icon != null )
            {
                // Null slots are ignored, so unassigned icons do no harm.
                icon.gameObject.SetActive( active );
            }
        }
    }
}
