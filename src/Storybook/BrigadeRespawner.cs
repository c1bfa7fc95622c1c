/*
 * Delays and then runs a fade-to-black respawn of the brigade after it dies. OnBrigadeDead starts
 * a countdown, and Update runs only while that countdown is active. When the countdown ends,
 * Update signals the respawn system and starts the fader. The fader then calls back three times:
 * once to move the brigade and camera to the active respawn point, once to signal the checkpoint
 * system, and once to signal that the respawn is over.
 */
using UnityEngine;

using UnityEngine.Events;

namespace Storybook{
public class BrigadeRespawner : MonoBehaviour {
	public Brigade brigade;
	public float respawnTime;
	public float blackTime;

	/// <summary>
	/// These delegates are built once in Awake and the same instances are passed to the fader on
	/// every respawn.
	/// </summary>
	private UnityAction m_OnFadeInAction;
	private UnityAction m_OnStartFadeOut;
	private UnityAction m_OnFadeOutAction;

	private float m_respawnerTimer;
	private CheckpointSystem m_CheckPointSystem;
	private MainRespawnSystem m_RespawnSystem;
	private Fader m_Fader;

	public float verticalOffset = 0.7f;

	/// <summary>
	/// Holds the last respawn point position, raised by verticalOffset. If no point is active, the
	/// brigade returns to this previous value, or to the origin before any respawn.
	/// </summary>
	private Vector2 m_lastCheckPointPosition = new Vector2();

	// Use this for initialization

	void Awake () {
		// Setup stops here without a brigade, because everything below needs it.
		if(brigade == null){
			Debug.LogError( "Brigade null in BrigadeRespawner");
			return;
		}

		m_RespawnSystem = MainRespawnSystem.Instance;
		m_CheckPointSystem = m_RespawnSystem.CheckpointSystem;

		brigade.brigadeDeadEvent.AddListener (OnBrigadeDead);

		m_Fader = EffectSystem.Instance.GetRespawnFader();
		m_OnFadeInAction = OnFadeInCompleted;
		m_OnStartFadeOut = OnStartFadeOut;
		m_OnFadeOutAction = OnFadeOutCompleted;

		// The component starts disabled, so the Update countdown runs only after OnBrigadeDead
		// turns it on.
		enabled = false;
	}

	void OnDestroy () {
		brigade.brigadeDeadEvent.RemoveListener (OnBrigadeDead);
	}

	public void OnBrigadeDead(){
		// A second death during the countdown restarts it at the full respawnTime.
		m_respawnerTimer = respawnTime;
		enabled = true;
	}

	private void OnFadeInCompleted(){
		RespawnPoint respawn = m_CheckPointSystem.GetActiveRespawnPoint();

		if( respawn != null ){
			m_lastCheckPointPosition.x = respawn.transform.position.x;
			m_lastCheckPointPosition.y = respawn.transform.position.y + verticalOffset; 
		
			Storybook.CameraSystem.CameraSystem.Instance.MoveInstantlyTo(respawn.gameObject);
		}

		FormationManager formationManager = brigade.GetFormationManager();
		// The default formation is activated before the move, so the brigade arrives in that
		// formation.
		formationManager.ActivateDefaultFormation(0.0f);
		brigade.MoveBrigadeTo(m_lastCheckPointPosition);

		// The reference is taken after activation, so the camera follows the formation that is now
		// active.
		GameObject formation = brigade.GetFormationManager().GetFormationReference();

		Storybook.CameraSystem.CameraSystem camSys = Storybook.CameraSystem.CameraSystem.Instance;
		camSys.ClearCinematicTargets();
		camSys.SetTargetAndRemoveAll(formation.transform);
	}

	private void OnStartFadeOut(){
		m_CheckPointSystem.SignalRespawn(RespawnType.DEATH);
	}

	private void OnFadeOutCompleted(){
		m_RespawnSystem.SignalEndRespawn(RespawnType.DEATH);
	}

	public void Update () {
		m_respawnerTimer -= UnityEngine.Time.deltaTime;
		// For example, with respawnTime 2 at 60 frames per second, this branch fires after about
		// 120 frames.
		if(m_respawnerTimer <= 0.0f){
			m_RespawnSystem.SignalStartRespawn(RespawnType.DEATH);
			m_Fader.DoFadeIn(m_OnFadeInAction, m_OnStartFadeOut, m_OnFadeOutAction, blackTime);
			// Disabling the component here makes the respawn start only once per death.
			enabled = false;
		}
	}
}

}
