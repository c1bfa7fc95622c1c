using System.Collections.Generic;
using Storybook.Effects;
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Spawns the game's visual effects by id from pools of effect prefabs, and holds the level
    /// and respawn faders. A pool's id is made from its prefab's name. Effects end by
    /// deactivating themselves, which frees them for the next spawn; when every copy of an effect
    /// is busy, the oldest is taken back and restarted.
    /// </summary>
    public class EffectSystem : MonoBehaviour
    {
        private static EffectSystem s_instance = null;

        [SerializeField]
        private Fader m_levelFader;

        [SerializeField]
        private Fader m_respawnFader;

        [SerializeField]
        private List<ObjectPool> m_effectPools = new List<ObjectPool>();

        private Dictionary<int, ObjectPool> m_poolDictionary = new Dictionary<int, ObjectPool>();

        public static EffectSystem Instance
        {
            get { return s_instance; }
        }

        public Fader LevelFader
        {
            get { return m_levelFader; }
        }

        public Fader GetLevelFader()
        {
            return m_levelFader;
        }

        public Fader GetRespawnFader()
        {
            return m_respawnFader;
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Debug.LogError("EffectSystem: an instance of this singleton already exists.");
                Destroy(this);
                return;
            }

            s_instance = this;
            CreatePools();
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Spawns a Spine effect (SimpleGfxEffect) at the position, playing at once.
        /// </summary>
        public GameObject SpawnGfxEffect(ObjectId effectId, Vector3 position)
        {
            return SpawnGfxEffect(effectId, position, Quaternion.identity, 0.0f);
        }

        /// <summary>
        /// Spawns a Spine effect (SimpleGfxEffect) at the position and rotation; it plays after the
        /// delay in seconds. Null for an unknown id.
        /// </summary>
        public GameObject SpawnGfxEffect(ObjectId effectId, Vector3 position, Quaternion rotation, float delay = 0.0f)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            SimpleGfxEffect gfxEffect = GetEffectComponent<SimpleGfxEffect>(effectGO);
            if (gfxEffect == null)
            {
                return null;
            }

            Place(effectGO, pool, position, rotation);
            gfxEffect.StartAnimation(delay);
            return effectGO;
        }

        /// <summary>
        /// Spawns an Animator effect (OLOGfxEffect) at the position and rotation and starts it; it
        /// runs until its StopAnimation. Null for an unknown id.
        /// </summary>
        public GameObject SpawnOLOGfxEffect(ObjectId effectId, Vector3 position, Quaternion rotation)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            OLOGfxEffect ologfxEffect = GetEffectComponent<OLOGfxEffect>(effectGO);
            if (ologfxEffect == null)
            {
                return null;
            }

            Place(effectGO, pool, position, rotation);
            // A reused effect must not follow its previous owner.
            ologfxEffect.SetEffectUpdater(null);
            ologfxEffect.StartAnimation(0.0f);
            return effectGO;
        }

        /// <summary>
        /// Starts a tint effect on the material properties. A tint copy is free when it is
        /// inactive or has finished its run. Null for an unknown id.
        /// </summary>
        public GameObject SpawnTintEffect(ObjectId effectId, MaterialProperties materialProperties)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, true, out pool);
            TintEffect tintEffect = GetEffectComponent<TintEffect>(effectGO);
            if (tintEffect == null)
            {
                return null;
            }

            effectGO.SetActive(true);
            tintEffect.ConfigureAndStart(materialProperties);
            return effectGO;
        }

        /// <summary>
        /// Hands out an explosion (ExplosionEffect) inactive: the caller places it, sets its
        /// parameters and activates it. Null for an unknown id.
        /// </summary>
        public GameObject SpawnBombEffect(ObjectId effectId)
        {
            ObjectPool pool;
            return GetFreeObject(effectId, false, out pool);
        }

        /// <summary>
        /// Plays a particle effect (ParticleEffect) at the position, its object scaled to size so
        /// the particles cover that area.
        /// </summary>
        public void SpawnParticle(ObjectId effectId, Vector3 position, Vector2 size)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            ParticleEffect particleEffect = GetEffectComponent<ParticleEffect>(effectGO);
            if (particleEffect == null)
            {
                return;
            }

            effectGO.transform.position = position;
            effectGO.transform.rotation = Quaternion.identity;
            effectGO.transform.localScale = new Vector3(size.x, size.y, 1.0f);
            effectGO.SetActive(true);
            particleEffect.particleSystem.Play(true);
        }

        /// <summary>
        /// Sends a particle trail (PathFollower) along a curved path from start to end in duration
        /// seconds and returns its transform, e.g. for the camera to follow. Null for an unknown
        /// id.
        /// </summary>
        public Transform SpawnParticlesOnPath(ObjectId effectId, Vector3 startPoint, Vector3 endPoint, float duration)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            PathFollower pathFollower = GetEffectComponent<PathFollower>(effectGO);
            if (pathFollower == null)
            {
                return null;
            }

            Place(effectGO, pool, startPoint, Quaternion.identity);
            effectGO.SetActive(true);
            pathFollower.ApplyParams(startPoint, endPoint, duration);
            pathFollower.StartTween();
            return effectGO.transform;
        }

        /// <summary>
        /// Spawns an effect (ScalableEffect) fitted to the collider of target and following it,
        /// moved by positionOffset. Null for an unknown id.
        /// </summary>
        public GameObject SpawnScalableEffect(ObjectId effectId, GameObject target, Vector2 positionOffset = default(Vector2))
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            ScalableEffect scalableEffect = GetEffectComponent<ScalableEffect>(effectGO);
            if (scalableEffect == null)
            {
                return null;
            }

            Place(effectGO, pool, target.transform.position, Quaternion.identity);
            // Set up before activation: OnEnable fits and starts the effect.
            scalableEffect.SetupEffect(target, positionOffset);
            effectGO.SetActive(true);
            return effectGO;
        }

        /// <summary>
        /// Spawns a stun effect (StunEffect) that follows followTransform. Null for an unknown id.
        /// </summary>
        public StunEffect SpawnStunEffect(ObjectId effectId, Transform followTransform)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            StunEffect stunEffect = GetEffectComponent<StunEffect>(effectGO);
            if (stunEffect == null)
            {
                return null;
            }

            Place(effectGO, pool, followTransform.position, Quaternion.identity);
            effectGO.SetActive(true);
            stunEffect.ConfigureAndStart(followTransform);
            return stunEffect;
        }

        /// <summary>
        /// Sprays blood (BloodParticleBehaviour) along direction, spread over maxAngleVariation
        /// degrees, from origin moved by displacement; the displacement's x is mirrored when
        /// facingLeft.
        /// </summary>
        public void SpawnBloodParticles(ObjectId effectId, Vector2 direction, float maxAngleVariation, Transform origin, Vector2 displacement, bool facingLeft)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            BloodParticleBehaviour bloodParticles = GetEffectComponent<BloodParticleBehaviour>(effectGO);
            if (bloodParticles == null)
            {
                return;
            }

            if (facingLeft)
            {
                displacement.x = -displacement.x;
            }

            Place(effectGO, pool, origin.position + (Vector3)displacement, Quaternion.identity);
            // Activated first: Awake stores the particle owners that Configure turns.
            effectGO.SetActive(true);
            bloodParticles.Configure(Mathf.Atan2(direction.y, direction.x), maxAngleVariation);
        }

        /// <summary>
        /// Launches a gib (GibEffect) from position with its parameters: a random angle and speed
        /// from their ranges, blood and a tint that ends it.
        /// </summary>
        public void SpawnGibEffect(ObjectId effectId, Vector3 position, GibsParams gibParams)
        {
            ObjectPool pool;
            GameObject effectGO = GetFreeObject(effectId, false, out pool);
            GibEffect gibEffect = GetEffectComponent<GibEffect>(effectGO);
            if (gibEffect == null)
            {
                return;
            }

            Place(effectGO, pool, position, Quaternion.identity);
            // Activated first: OnEnable finds the rigidbody that Configure launches.
            effectGO.SetActive(true);
            gibEffect.Configure(position, gibParams);
        }

        private void CreatePools()
        {
            foreach (ObjectPool pool in m_effectPools)
            {
                if (pool.prefab == null)
                {
                    Debug.LogError("EffectSystem: prefab missing in pool configuration. Skipping.");
                    continue;
                }

                // Two prefabs with the same name share one id; the later one wins.
                int poolKey = new ObjectId(pool.prefab.name, ObjectId.Usage.Animator).Id;
                GameObject father = new GameObject(pool.prefab.name);
                father.transform.SetParent(transform, false);
                pool.OnStart(father);
                m_poolDictionary[poolKey] = pool;
            }
        }

        /// <summary>
        /// The first free copy in the effect's pool; when none is free, the oldest copy is
        /// deactivated and handed out. Null for an unknown id or an empty pool.
        /// </summary>
        private GameObject GetFreeObject(ObjectId effectId, bool isTintEffect, out ObjectPool pool)
        {
            if (effectId == null || !m_poolDictionary.TryGetValue(effectId.Id, out pool))
            {
                Debug.LogErrorFormat("EffectSystem: no pooled effect with id {0}.", effectId == null ? "null" : effectId.Id.ToString());
                pool = null;
                return null;
            }

            for (int i = 0; i < pool.poolSize; ++i)
            {
                GameObject candidate = pool.Get();
                if (candidate == null)
                {
                    return null;
                }

                if (IsFree(candidate, isTintEffect))
                {
                    return candidate;
                }
            }

            // After a full turn Get is back at the copy handed out longest ago.
            GameObject recycled = pool.Get();
            if (recycled != null)
            {
                Debug.LogWarningFormat("EffectSystem: every {0} is busy; the oldest is restarted.", pool.prefab.name);
                recycled.SetActive(false);
            }
            return recycled;
        }

        private static bool IsFree(GameObject candidate, bool isTintEffect)
        {
            if (!candidate.activeInHierarchy)
            {
                return true;
            }

            // A tint stays active after its run, so a finished one is free as well.
            if (isTintEffect)
            {
                TintEffect tintEffect = candidate.GetComponent<TintEffect>();
                return tintEffect != null && !tintEffect.IsRunning();
            }

            return false;
        }

        private static T GetEffectComponent<T>(GameObject effectGO) where T : Component
        {
            if (effectGO == null)
            {
                return null;
            }

            T effect = effectGO.GetComponent<T>();
            if (effect == null)
            {
                Debug.LogErrorFormat("EffectSystem: {0} has no {1}.", effectGO.name, typeof(T).Name);
            }
            return effect;
        }

        /// <summary>
        /// Sets the copy where it is asked for, with its prefab's scale, since callers flip the
        /// scale they get.
        /// </summary>
        private static void Place(GameObject effectGO, ObjectPool pool, Vector3 position, Quaternion rotation)
        {
            effectGO.transform.position = position;
            effectGO.transform.rotation = rotation;
            effectGO.transform.localScale = pool.prefab.transform.localScale;
        }
    }
}
