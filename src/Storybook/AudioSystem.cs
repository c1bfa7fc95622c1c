/*
 * Keeps one persistent audio object that looks up three FMOD buses by path and controls them.
 * Awake claims the static instance and destroys later copies. Start fetches the buses, applies the
 * inspector mute flags and subscribes to the level system's load-complete callback, which connects
 * in-game SFX pausing to the game pause manager. Losing focus mutes the music and SFX buses, and
 * other code can set a volume per bus.
 */
using UnityEngine;

namespace Storybook {
	public class AudioSystem : MonoBehaviour {

		public enum Bus {
			MusicBus = 0,
			SfxBus = 1,
			SfxInGameBus = 2
		}

		private static readonly string MUSIC_BUS = "bus:/Music";
		private static readonly string SFX_BUS = "bus:/SFX";
		private static readonly string SFX_INGAME_BUS = "bus:/SFX/INGAME";
		
		[SerializeField]
		private bool muteMusicBus;
		[SerializeField]
		private bool muteSfxBus;

		private static AudioSystem s_instance;
		private FMOD.Studio.Bus m_musicBus;
		private FMOD.Studio.Bus m_sfxBus;
		private FMOD.Studio.Bus m_sfxInGameBus;
		private ListenerMethod<GamePauseManager.GamePauseManagerState> m_onGamePauseEvent;

		public static AudioSystem Instance {
			get {
				return s_instance;
			}
		}

		/// <summary>
		/// A Bus value outside the three enum members falls through and changes nothing. This only
		/// reaches FMOD after Start has fetched the bus handles.
		/// </summary>
		public void SetVolume(Bus bus, float value) {
			switch (bus) {
				case Bus.MusicBus:
					m_musicBus.setVolume(value);
					break;
				case Bus.SfxBus:
					m_sfxBus.setVolume(value);
					break;
				case Bus.SfxInGameBus:
					m_sfxInGameBus.setVolume(value);
					break;
			}
		}

		private void Awake() {
			if (s_instance == null) {
				if (Application.isPlaying) {
					DontDestroyOnLoad(this.gameObject);
				}
				s_instance = this;
			} else if (s_instance != this) {
				Destroy(this.gameObject);
			}
		}

		private void Start() {
			m_musicBus = FMODUnity.RuntimeManager.GetBus(MUSIC_BUS);
			m_sfxBus = FMODUnity.RuntimeManager.GetBus(SFX_BUS);
			m_sfxInGameBus = FMODUnity.RuntimeManager.GetBus(SFX_INGAME_BUS);

			m_onGamePauseEvent = new ListenerMethod<GamePauseManager.GamePauseManagerState>(GamePauseEvent);

			LevelSystem.Instance.SubscribeToLoadComplete(LoadComplete);

			// This mute uses volume 0, which is separate from the mute set in OnApplicationFocus,
			// so regaining focus does not undo it.
			if (muteMusicBus) {
				SetVolume(Bus.MusicBus, 0);
			}
			if (muteSfxBus) {
				SetVolume(Bus.SfxBus, 0);
			}
		}

		void LoadComplete() {
			GamePauseManager gamePauseManager = GamePauseManager.Instance;
			if (gamePauseManager != null) {
				gamePauseManager.SubscribeToGamePauseEvent(m_onGamePauseEvent);
			}
		}

		void GamePauseEvent(GamePauseManager.GamePauseManagerState gamePauseManagerState) {
			switch (gamePauseManagerState) {
				case GamePauseManager.GamePauseManagerState.PAUSE:
					m_sfxInGameBus.setPaused(true);
					break;
				case GamePauseManager.GamePauseManagerState.UNPAUSE:
					m_sfxInGameBus.setPaused(false);
					break;
			}
		}

		void OnApplicationFocus(bool focus) {
			m_musicBus.setMute(!focus);
			m_sfxBus.setMute(!focus);
		}
	}
}
