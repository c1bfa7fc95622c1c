/*
 * Starts a screen fade on the level fader cached in Awake, setting time scale and color first and
 * then fading in, fading out, or both in that order when both flags are set. The action finishes
 * at once when no completion event is assigned; otherwise it stays active until the fader's
 * callback sends that event.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Fader")]
    public class FaderTrigger : FsmStateAction
	{
		private Storybook.Fader m_fader;
		public FsmFloat timeScale;
		public FsmColor color;
		public FsmBool triggerFadeIn;
		public FsmBool triggerFadeOut;
        public FsmEvent fadeCompleted;

        public override void Reset()
        {
            base.Reset();
            timeScale = 1.0f;
            color = null;
            triggerFadeIn = false;
            triggerFadeOut = false;
            fadeCompleted = null;
        }

        public override void Awake()
		{
			base.Awake();
			// The fader is fetched once here, so OnEnter uses this cached reference for every
			// fade.
			m_fader = Storybook.EffectSystem.Instance.LevelFader;
		}

		public override void OnEnter() 
		{
			base.OnEnter();

			if (triggerFadeIn.Value)
			{
				m_fader.SetTimeScale(timeScale.Value);
                m_fader.SetColor(color.Value);
                m_fader.DoFadeIn(OnFadeCompleted);
			}

			if (triggerFadeOut.Value)
			{
				m_fader.SetTimeScale(timeScale.Value);
                m_fader.SetColor(color.Value);
                m_fader.DoFadeOut(OnFadeCompleted);
			}

			// With an event assigned, the state is left by that event rather than by Finish.
			if (fadeCompleted == null)
			{
				Finish();
			}
		}

		private void OnFadeCompleted()
		{
			// Guards the callback so no event is sent when none was assigned.
			if (fadeCompleted != null)
			{
				Fsm.Event(fadeCompleted);
			}
		}
    }
}
