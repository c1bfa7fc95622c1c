/*
 * Runs a brigade's quick-respawn sequence after damage that requests an immediate respawn.
 * OnBrigadeAttacked only arms the sequence; Update then advances a state machine at most one state
 * per frame. The steps are ink splashes at each character's death position, hiding the brigade,
 * waiting, particle trails from each death position to the active respawn point, moving and
 * re-forming the brigade, freezing it until the formation is ready, showing it again and finally
 * unfreezing it. The death positions gathered at the start feed both the ink effects and the trail
 * timing, and the longest trail sets the wait and the exclusive camera target. The respawn system
 * is signalled at the start, when the brigade moves, and at the end.
 */
using System.Collections.Generic;
using Storybook.CameraSystem;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;  

namespace Storybook
{
    public class BrigadeQuickRespawner : MonoBehaviour
    {
        

        /// <summary>
        /// This is the trail speed in world units per second. For example, a trail of length 5 at
        /// speed 10 lasts 0.5 s.
        /// </summary>
        public float RespawnSpeed = 10.0f;
        /// <summary>
        /// This is the total delay from the hide countdown to the respawn effect. It is split
        /// between WAIT_HIDE_BRIGADE and WAIT_START_TIMER.
        /// </summary>
        public float WaitTime = 1.0f; 
        /// <summary>
        /// This is the upper bound of the random start delay given to each ink splash.
        /// </summary>
        public float SingleBloddEffectMaxDelay = 0.5f;

        [Tooltip("Brigade freeze time after respawn")]
        public float BrigadeFreezeTime = 1.0f;

        public Brigade Brigade;
        /// <summary>
        /// This is the delay before the brigade is hidden, and it is subtracted from the WaitTime
        /// countdown when the hide happens.
        /// </summary>
        public float WaitTimeBeforeHidingBrigade;

        private MainRespawnSystem m_RespawnSystem;
        private QuickRespawnSystem m_QuickRespawnSystem;
        private EffectSystem m_FxSystem;
        private CameraSystem.CameraSystem m_CameraSystem;

        private float m_EffectTime;
        private float m_WaitTime;
        private float m_WaitTimeBeforeHidingBrigade;
        private float m_brigadeFreezeTimer;
        private int m_frameBeforeBrigadeShow;
        private Transform m_Target;
        /// <summary>
        /// Rail state is captured at the start, so the camera returns to rails after the respawn if
        /// they were on.
        /// </summary>
        private bool m_railsWasActive;

        /// <summary>
        /// The positions are filled once per sequence and shared by SpawnInkEffect and
        /// CalculateEffect.
        /// </summary>
        private List<Vector2> m_DeathPositions = new List<Vector2>();
        /// <summary>
        /// This holds the handle returned by SetExclusiveTarget. It is released and set back to
        /// INVALID_TARGET in MOVE_BRIGADE.
        /// </summary>
        private int m_ExclusiveCameraHandle = CameraSystem.CameraSystem.INVALID_TARGET;

        private RespawnPoint m_ActiveRespawnPoint;
        
        private Vector2 m_RespawnPosition= new Vector2();

        private static readonly ObjectId RESPAWN_PARTICLE_ID = new ObjectId("RespawnParticle", ObjectId.Usage.Animator);
        private static readonly ObjectId SPAWN_INK_ID = new ObjectId("SplashInk", ObjectId.Usage.Animator);

        /// <summary>
        /// The states are listed in the order Update visits them, and IDLE is the only state in
        /// which a new request is accepted.
        /// </summary>
        private enum QuickRespawnState
        {
            IDLE,
            SPAWN_INK_EFFECT,
            WAIT_HIDE_BRIGADE,
            WAIT_START_TIMER,
            SPAWN_RESPAWN_EFFECT,
            WAIT_RESPAWN_EFFECT,
            MOVE_BRIGADE,
            FREEZE_BRIGADE,
            SHOW_BRIGADE,
            UNFREEZE_BRIGADE
        }

        private QuickRespawnState m_QuickRespawnState;

        public void Start()
        {
            m_QuickRespawnState = QuickRespawnState.IDLE;

            // A missing dependency disables the component, so Update never runs and no damage
            // listener is added.
            if (Brigade == null)
            {
                Debug.LogError("Brigade is Null!!");
                enabled = false;
                return;
            }

            if (MainRespawnSystem.Instance == null)
            {
                Debug.LogError("RespawnSystem is Null!");
                enabled = false;
                return;
            }
            m_RespawnSystem = MainRespawnSystem.Instance;
            Brigade.brigadeDamageEvent.damageEvent.AddListener(OnBrigadeAttacked);
            m_FxSystem = EffectSystem.Instance;
            m_CameraSystem = Storybook.CameraSystem.CameraSystem.Instance;
            m_QuickRespawnSystem = m_RespawnSystem.QuickRespawnSystem;
        }

        private void Update()
        {
            switch (m_QuickRespawnState)
            {
                case QuickRespawnState.IDLE:
                    break;

                case QuickRespawnState.SPAWN_INK_EFFECT:
                    m_railsWasActive = CameraSystem.CameraSystem.Instance.IsRailsEnabled;

                    // Positions are copied now, before the brigade moves, because later states
                    // still need where each character died.
                    m_DeathPositions.Clear();
                    for (int i = 0; i < Brigade.CharacterList.Count; i++)
                    {
                        m_DeathPositions.Add(Brigade.CharacterList[i].transform.position);
                    }

                    m_RespawnSystem.SignalStartRespawn(RespawnType.QUICK);

                    SpawnInkEffect();
                    m_QuickRespawnState = QuickRespawnState.WAIT_HIDE_BRIGADE;
                    break;

                case QuickRespawnState.WAIT_HIDE_BRIGADE:
                    // For example, with WaitTime 1.0 and WaitTimeBeforeHidingBrigade 0.3, the
                    // brigade hides after about 0.3 s. Subtracting 0.3 then leaves 0.7 s for
                    // WAIT_START_TIMER.
                    m_WaitTimeBeforeHidingBrigade -= Time.deltaTime;

                    if (m_WaitTimeBeforeHidingBrigade <= 0.0f)
                    {
                        Brigade.SetVisibility(false);
                        m_QuickRespawnState = QuickRespawnState.WAIT_START_TIMER;
                        m_WaitTime -= WaitTimeBeforeHidingBrigade;
                    }
                    break;

                case QuickRespawnState.WAIT_START_TIMER:
                    m_WaitTime -= Time.deltaTime;

                    if (m_WaitTime <= 0.0f)
                    {
                        m_QuickRespawnState = QuickRespawnState.SPAWN_RESPAWN_EFFECT;
                    }
                    break;

                case QuickRespawnState.SPAWN_RESPAWN_EFFECT:
                    // The camera goes back to the formation reference, on rails if rails were
                    // active when the sequence began.
                    GameObject targeter = Brigade.GetFormationManager().GetFormationReference();
                    if (m_railsWasActive)
                        CameraSystem.CameraSystem.Instance.EnableRails(0.0f, targeter.transform);
                    else
                        CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAll(targeter.transform);
                    // With no active respawn point, ExecuteRespawn returns early, and the sequence
                    // is abandoned with the brigade shown and damageable again.
                    ExecuteRespawn();
                    if (m_ActiveRespawnPoint == null)
                    {
                        Brigade.SetVisibility(true);
                        Brigade.DamageEnabled = true;
                        m_RespawnSystem.SignalEndRespawn(RespawnType.QUICK);
                        m_QuickRespawnState = QuickRespawnState.IDLE;
                        break;
                    }
                    m_QuickRespawnState = QuickRespawnState.WAIT_RESPAWN_EFFECT;
                    break;

                case QuickRespawnState.WAIT_RESPAWN_EFFECT:
                    m_EffectTime -= Time.deltaTime;

                    // m_EffectTime holds the longest trail duration from CalculateEffect. With no
                    // death positions it stays at -1, so this state ends on the next frame.
                    if (m_EffectTime <= 0)
                    {
                        m_QuickRespawnState = QuickRespawnState.MOVE_BRIGADE;
                    }
                    break;

                case QuickRespawnState.MOVE_BRIGADE:
                    // Only x and y are copied into the reused vector before the brigade is moved
                    // there.
                    m_RespawnPosition.x = m_ActiveRespawnPoint.transform.position.x;
                    m_RespawnPosition.y = m_ActiveRespawnPoint.transform.position.y;

                    Brigade.MoveBrigadeTo(m_RespawnPosition);
                    m_QuickRespawnSystem.SignalRespawn(RespawnType.QUICK);
                    
                    FormationManager fm = Brigade.GetFormationManager();
                    fm.ActivateDefaultFormation(0.0f);

                    // The exclusive camera target set for the longest trail is released once the
                    // brigade has arrived.
                    m_CameraSystem.UnsetExlusiveTarget(m_ExclusiveCameraHandle);
                    m_ExclusiveCameraHandle = CameraSystem.CameraSystem.INVALID_TARGET;

                    m_Target = null;
                    m_EffectTime = -1.0f;
                    m_WaitTime = WaitTime;
                    m_QuickRespawnState = QuickRespawnState.FREEZE_BRIGADE;
                    break;

                case QuickRespawnState.FREEZE_BRIGADE:
                    FormationManager formationManager = Brigade.GetFormationManager();
                    // This state waits frame by frame until the default formation reports ready.
                    // Only then is the brigade frozen and the end of the respawn signalled, before
                    // it is shown again.
                    if (formationManager.IsFormationReady())
                    {
                        m_brigadeFreezeTimer = BrigadeFreezeTime;
                        formationManager.Freeze();
                        m_QuickRespawnState = QuickRespawnState.SHOW_BRIGADE;
                        m_ActiveRespawnPoint = null;
                        m_RespawnSystem.SignalEndRespawn(RespawnType.QUICK);
                        m_frameBeforeBrigadeShow =
                            3; // wait 1/20 second before showing brigade, so that formations can be set correctly
                    }
                    break;

                case QuickRespawnState.SHOW_BRIGADE:
                    // The counter drops once per frame, so starting from 3 the brigade appears on
                    // the third frame spent in this state.
                    m_frameBeforeBrigadeShow--;
                    if (m_frameBeforeBrigadeShow <= 0)
                    {
                        Brigade.SetVisibility(true);
                        m_QuickRespawnState = QuickRespawnState.UNFREEZE_BRIGADE;
                    }
                    break;

                case QuickRespawnState.UNFREEZE_BRIGADE:
                {
                    // Damage is re-enabled together with the unfreeze, BrigadeFreezeTime after the
                    // formation was frozen.
                    m_brigadeFreezeTimer -= Time.deltaTime;

                    if (m_brigadeFreezeTimer <= 0.0f)
                    {
                        FormationManager unfreezeManager = Brigade.GetFormationManager();
                        unfreezeManager.Unfreeze();
                        Brigade.DamageEnabled = true;
                        m_QuickRespawnState = QuickRespawnState.IDLE;
                    }
                    break;
                }
            }
        }

        private void OnBrigadeAttacked(EventParameters parameters)
        {
            // Damage without IMMEDIATE_RESPAWN is ignored here. A request that arrives while a
            // sequence is running is dropped with a warning, not queued.
            bool immediateRespawn = parameters.GetBoolParameter(DamageEvent.IMMEDIATE_RESPAWN);

            if (immediateRespawn)
            {
                if (m_QuickRespawnState != QuickRespawnState.IDLE)
                {
                    Debug.LogWarning("Received request while processing another, skip");
                    return;
                }

                // Damage is switched off at once and stays off until UNFREEZE_BRIGADE, or the
                // abandoned path in SPAWN_RESPAWN_EFFECT, turns it back on.
                Brigade.DamageEnabled  = false;
                m_WaitTime = WaitTime; 
                m_WaitTimeBeforeHidingBrigade = WaitTimeBeforeHidingBrigade;
                m_QuickRespawnState = QuickRespawnState.SPAWN_INK_EFFECT;
            }
        }

        

        private void SpawnInkEffect()
        {
            for (int i = 0; i < m_DeathPositions.Count; ++i)
            {
                Vector2 worldPosition = m_DeathPositions[i];
                // Each splash gets a random rotation about the Z axis and a random start delay
                // between 0 and SingleBloddEffectMaxDelay.
                float randomAngle = Random.Range(0.0f, 360.0f);

                Quaternion rot = Quaternion.identity;
                rot *= Quaternion.AngleAxis(randomAngle, Vector3.forward);

                GameObject effect = m_FxSystem.SpawnGfxEffect(SPAWN_INK_ID, worldPosition, rot, Random.Range(0, SingleBloddEffectMaxDelay));

                // Only the first character's splash becomes the camera target.
                if (i == 0)
                {
                    Storybook.CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAll(effect.transform);
                }
            }
        }

        private void ExecuteRespawn()
        {
            m_ActiveRespawnPoint = m_QuickRespawnSystem.GetActiveRespawnPoint();
            if (m_ActiveRespawnPoint == null)
            {
                Debug.LogError("No Active Respawn point!!! You said it wouldn't happen! :P");
                return;
            }

            // m_EffectTime and m_Target are filled by CalculateEffect, and the camera is then held
            // on the longest-running trail.
            m_EffectTime = -1.0f;
            CalculateEffect(out m_Target, out m_EffectTime);
            m_ExclusiveCameraHandle = m_CameraSystem.SetExclusiveTarget(m_Target);
        }

        private void CalculateEffect(out Transform mostDurableTransform, out float maxTime)
        {
            Vector2 activeSpawnPosition = m_ActiveRespawnPoint.transform.position;
            mostDurableTransform = null;
            maxTime = -1.0f;

            for (int i = 0; i < m_DeathPositions.Count; ++i)
            {
                Vector2 deathPosition = m_DeathPositions[i];
                float distance = (deathPosition - activeSpawnPosition).magnitude;

                // A zero speed is nudged by Mathf.Epsilon before dividing, and this changes the
                // public field itself.
                if (Mathf.Approximately(RespawnSpeed, 0.0f))
                {
                    RespawnSpeed += Mathf.Epsilon;
                }

                // For example, a death at (10, 0), a respawn point at (0, 0) and speed 10 give 1
                // s. The largest duration across all characters, and its trail transform, are what
                // CalculateEffect returns.
                float durationInSeconds = distance / RespawnSpeed;
                Transform time = m_FxSystem.SpawnParticlesOnPath(RESPAWN_PARTICLE_ID, deathPosition, activeSpawnPosition, durationInSeconds);

                if (durationInSeconds > maxTime)
                {
                    mostDurableTransform = time;
                    maxTime = durationInSeconds;
                }
            }
        }
    }
}
