/*
 * Shows one per-device interaction icon, or a stop icon, by driving animator triggers. Init looks
 * up an optional sound component and subscribes to input-device changes, which Shutdown must undo.
 * A Show call picks the animator, deactivates the other icon objects, fires the fade-in trigger
 * and plays the appear sound only when the chosen icon differs from the current one. Hide fires
 * the fade-out trigger and forgets the icon. While any icon is shown, a device change re-runs
 * ShowInteractionIcon so the icon follows the controller in use.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Rewired;
using Storybook.Utils;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Storybook
{
	[System.Serializable]
	public class InteractionIcon
	{
		[Header( "Icons animator" )]
		[Tooltip( "Animator for keyboard interaction icon" )]
		public Animator iconInteractionKeyboard;
		[Tooltip( "Animator for PS4 interaction icon" )]
		public Animator iconInteractionPS4;
		[Tooltip( "Animator for XBOX interaction icon" )]
		public Animator iconInteractionXBOX;
		[Tooltip( "Animator for SWITCH interaction icon" )]
		public Animator iconInteractionSWITCH;
		[Tooltip( "Animator for optional stop icon" )]
		public Animator iconStop;

		[Header( "Fade in Param" )]
		public ObjectId fadeInParam = new ObjectId( "FadeIn", ObjectId.Usage.Animator );
		[Header( "Fade out Param" )]
		public ObjectId fadeOutParam = new ObjectId( "FadeOut", ObjectId.Usage.Animator );

		[Header( "Audio" )]
		public ObjectId HUDSoundComponentId;
		public ObjectId sfxButtonAppear;

		/// <summary>
		/// Icon currently shown, or null after Hide; each Show call compares against it, so
		/// repeated calls skip activation, the fade-in and the sound.
		/// </summary>
		Animator m_activeIcon;
		PausableObjectRenderer m_pausableObjectRenderer = new PausableObjectRenderer();
		SoundComponent m_soundComponent;

		public void Init()
		{
			// With no configured id, m_soundComponent stays null and the appear sound is never
			// played.
			if ( !HUDSoundComponentId.IsInvalid() )
			{
				var HUDObject = SceneReferenceSystem.Instance.Get( HUDSoundComponentId );
				m_soundComponent = HUDObject.GetComponent<SoundComponent>();
			}

			InputReader.Instance.SubscribeToInputDeviceBehaviourChangeEvent( InputDeviceBehaviourChangeEvent );
		}

		public void Shutdown()
		{
			InputReader.Instance.UnsubscribeInputDeviceBehaviourChangeEvent( InputDeviceBehaviourChangeEvent );
		}

		/// <summary>
		/// Adds to world position, so each call shifts again: two calls with (0, 1) move every
		/// assigned icon up by 2; z is left alone.
		/// </summary>
		public void SetupOffset( Vector2 offset )
		{
			if ( iconInteractionKeyboard != null )
			{
				iconInteractionKeyboard.transform.position += new Vector3( offset.x, offset.y, 0 );
			}
			if ( iconInteractionPS4 != null )
			{
				iconInteractionPS4.transform.position += new Vector3( offset.x, offset.y, 0 );
			}
			if ( iconInteractionXBOX != null )
			{
				iconInteractionXBOX.transform.position += new Vector3( offset.x, offset.y, 0 );
			}
			if ( iconInteractionSWITCH != null )
			{
				iconInteractionSWITCH.transform.position += new Vector3( offset.x, offset.y, 0 );
			}
			if ( iconStop != null )
			{
				iconStop.transform.position += new Vector3( offset.x, offset.y, 0 );
			}
		}

		public void ShowInteractionIcon()
		{
			Animator platformIconAnimation = GetPlatformIconAnimation();
			// Example: the keyboard icon is shown and the player picks up an XBOX pad; the
			// device-change callback lands here, XBOX differs from keyboard, so the XBOX icon is
			// activated alone and fades in.
			if ( m_activeIcon != platformIconAnimation )
			{
				m_activeIcon = platformIconAnimation;
				ExclusiveActivate( m_activeIcon );
				SetFadeInParam( m_activeIcon );
			}

			// Runs on every call, whether or not the icon changed, and needs the chosen animator
			// to be assigned.
			m_pausableObjectRenderer.SetTargetRenderer( m_activeIcon.GetComponent<Renderer>() );
			m_pausableObjectRenderer.SubscribeToGamePauseEvent();
		}

		public void ShowStopIcon()
		{
			Animator platformIconAnimation = iconStop;
			if ( m_activeIcon != platformIconAnimation )
			{
				m_activeIcon = platformIconAnimation;
				ExclusiveActivate( iconStop );
				SetFadeInParam( m_activeIcon );
			}

			m_pausableObjectRenderer.SetTargetRenderer( m_activeIcon.GetComponent<Renderer>() );
			m_pausableObjectRenderer.SubscribeToGamePauseEvent();
		}

		public void Hide()
		{
			if ( m_activeIcon != null )
			{
				// Only the fade-out trigger is set; the icon object stays active and its animator
				// handles the fade.
				SetFadeOutParam( m_activeIcon );
				m_activeIcon = null;
			}

			m_pausableObjectRenderer.UnsubscribeFromGamePauseEvent();
		}

		/// <summary>
		/// Deactivates each assigned icon object at once, without fade triggers or sound.
		/// </summary>
		public void OnDisable()
		{
			if ( iconInteractionKeyboard != null )
			{
				iconInteractionKeyboard.gameObject.SetActive( false );
			}
			if ( iconInteractionPS4 != null )
			{
				iconInteractionPS4.gameObject.SetActive( false );
			}
			if ( iconInteractionXBOX != null )
			{
				iconInteractionXBOX.gameObject.SetActive( false );
			}
			if ( iconInteractionSWITCH != null )
			{
				iconInteractionSWITCH.gameObject.SetActive( false );
			}
			if ( iconStop != null )
			{
				iconStop.gameObject.SetActive( false );
			}
		}

		Animator GetPlatformIconAnimation()
		{
			InputDeviceBehaviour inputDeviceBehaviour = InputReader.Instance.GetInputDeviceBehaviour();
			Animator icon = null;
			switch ( inputDeviceBehaviour )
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
					// Unknown devices log an error and fall back to the PS4 icon.
					Debug.LogError( "Case not handle yet" );
					icon = iconInteractionPS4;
					break;
			}

			return icon;
		}

		void SetFadeInParam( Animator icon )
		{
			// Triggers are set only on initialized animators; both are reset first so a leftover
			// trigger from an earlier show or hide cannot fire after this one. The sound plays
			// either way.
			if ( icon.isInitialized )
			{
				icon.ResetTrigger( fadeInParam );
				icon.ResetTrigger( fadeOutParam );
				icon.SetTrigger( fadeInParam );
			}

			if ( m_soundComponent != null )
			{
				m_soundComponent.Play( sfxButtonAppear );
			}
		}

		void SetFadeOutParam( Animator icon )
		{
			if ( icon.isInitialized )
			{
				icon.ResetTrigger( fadeInParam );
				icon.ResetTrigger( fadeOutParam );
				icon.SetTrigger( fadeOutParam );
			}
		}

		void ExclusiveActivate( Animator exclusiveIcon )
		{
			// Deactivates every other assigned icon; a null argument deactivates them all, and
			// SetIconActive skips unassigned fields.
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
			if ( exclusiveIcon != iconStop )
			{
				SetIconActive( iconStop, false );
			}

			SetIconActive( exclusiveIcon, true );
		}

		void SetIconActive( Animator icon, bool active )
		{
			if ( icon != null )
			{
				icon.gameObject.SetActive( active );
			}
		}

		/// +Input call backs
		void InputDeviceBehaviourChangeEvent( InputDeviceBehaviour inputDeviceBehaviour )
		{
			// Only reacts while an icon is shown, so a hidden icon stays hidden after a device
			// change.
			if ( m_activeIcon != null )
			{
				ShowInteractionIcon();
			}
		}
	}
}
