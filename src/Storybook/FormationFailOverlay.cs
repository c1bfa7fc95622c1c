/*
 * Shows a short-lived overlay of puppet sprites where a formation failed to activate for a
 * physical reason. Start builds a fixed pool of hidden puppets, subscribes to the formation fail
 * event, registers itself on the brigade and disables the component. ShowFailOverlay places pooled
 * puppets at the formation's slots, starts their tint and enables the component. Update then
 * counts the visibility time down while the brigade is not paused, and at zero it hides every
 * puppet and disables itself again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class FormationFailOverlay : MonoBehaviour
    {
        [Tooltip("Reference to the brigade")]
        public Brigade brigade;

        [Tooltip("Reference to the puppet that will replace the character")]
        public GameObject puppetPrefab;

        /// <summary>
        /// Seconds left before the puppets are hidden; it only counts down while the component is
        /// enabled.
        /// </summary>
        private float m_visibilityTimer = 0.0f;

        [Tooltip("Visibility duration in seconds")]
        public float visibilityDuration = 1.0f;

        [Tooltip("Max number of puppets to use")]
        public int maxPuppetCount = 8;

        private List<SpriteRenderer> m_puppetSpriteList = new List<SpriteRenderer>(); 

        // Update is called once per frame
        void Update ()
        {
            // A paused brigade freezes the countdown, so the overlay stays up for the whole pause.
            if(brigade.IsPaused)
            {
                return;
            }

            // With visibilityDuration 1.0 and a frame time of 0.25, the fourth unpaused frame
            // brings the timer to 0 and hides the overlay.
            m_visibilityTimer -= Time.deltaTime;
            if(m_visibilityTimer <= 0.0f)
            {
                HidePuppets();
                enabled = false;            //disable the component
            }
        }

        void Start()
        {
            for (int i = 0; i < maxPuppetCount; ++i)
            {
                // A failure in this loop returns from Start before the event subscription and
                // brigade registration below, keeping only the puppets pooled so far.
                GameObject puppetGameObject = (GameObject)GameObject.Instantiate(puppetPrefab);

                if (puppetGameObject == null)
                {
                    Debug.LogError("Can't load puppet: " + puppetPrefab.name);
                    return;
                }

                puppetGameObject.transform.parent = transform;

                SpriteRenderer puppetSpriteRenderer = puppetGameObject.GetComponent<SpriteRenderer>();
                if (puppetSpriteRenderer == null)
                {
                    Debug.LogError("SpriteRenderer not found in : " + puppetPrefab.name);
                    return;
                }

                // Pooled puppets start hidden, and only ShowFailOverlay enables them.
                puppetSpriteRenderer.enabled = false;

                m_puppetSpriteList.Add(puppetSpriteRenderer);
            }

            brigade.GetFormationManager().formationFailEvent.AddListener(OnFormationFailEvent);
            brigade.FormationFailOverlayReference = this;

            enabled = false;                //disable the component

            m_visibilityTimer = 0.0f;
        }

        private void OnDestroy()
        {
            brigade.GetFormationManager().formationFailEvent.RemoveListener(OnFormationFailEvent);
        }

        private void OnFormationFailEvent()
        {
            IFormation formationActivationFailed = brigade.FormationActivationFailed;

            if (formationActivationFailed.GetFailedFormationReason() == FailedFormationReason.PHYSICAL)
            {
                IFormationConfiguration formationConfiguration = formationActivationFailed.GetFormationConfiguration();
                bool rotateCharacterPositions = formationConfiguration.RotateCharaPositionOnActivation();
                // Configurations that don't rotate positions on activation get an angle of 0, so
                // their puppets ignore the ground slope.
                float avgCharaGroundAngle = (rotateCharacterPositions) ? formationActivationFailed.GetAvgCharaGroundAngle() : 0.0f;

                var formationPoint = (Vector2)formationConfiguration.GetFormationPosition();
                ShowFailOverlay(formationConfiguration, formationPoint, avgCharaGroundAngle);
            }
        }

        public void ShowFailOverlay(IFormationConfiguration formationConfiguration, Vector2 formationPoint, float terrainAngle)
        { 
            // One pooled puppet per brigade character; characters beyond the pool size get no
            // puppet.
            int puppetCount = Mathf.Min(brigade.GetCharacterCount(), m_puppetSpriteList.Count);
            for (int i = 0; i < puppetCount; ++i)
            {
                SpriteRenderer puppetSpriteRenderer = m_puppetSpriteList[i];

                // The slot's position is used below as an offset: it is turned by the terrain
                // angle, then shifted by the configuration offset and the formation point.
                PositionCharacterData wheelCharaData = formationConfiguration.GetPositionCharaData(i, formationPoint);

                Vector3 offsetPosition = wheelCharaData.position;
                // Example: an offset of (1, 0) with a terrain angle of 90 becomes (0, 1). A
                // configuration offset of (0, 0.5) and a formation point of (10, 2) then put the
                // puppet at (10, 3.5).
                offsetPosition = Quaternion.Euler(0, 0, terrainAngle) * offsetPosition;
                var offsetPosition2D = (Vector2)(offsetPosition + formationConfiguration.GetFormationPositionOffset());
                offsetPosition2D += formationPoint;

                Quaternion rotation = wheelCharaData.rotation;
                // Only the z angle of the slot rotation is kept, and the terrain angle is not
                // added to it.
                float rotationAngle = rotation.eulerAngles.z;

                puppetSpriteRenderer.transform.position = offsetPosition2D;
                puppetSpriteRenderer.transform.rotation = Quaternion.Euler(0, 0, rotationAngle);
                puppetSpriteRenderer.enabled = true;

                StartTintEffect(puppetSpriteRenderer);
            }

            // Each call restarts the full countdown, even while an earlier overlay is still
            // visible.
            m_visibilityTimer = visibilityDuration;
            enabled = true;                 //enable the component
        }

        private void StartTintEffect(SpriteRenderer puppetRenderer)
        {
            TintEffect tintEffect = puppetRenderer.GetComponent<TintEffect>();
            if (tintEffect == null)
            {
                Debug.LogError("TintEffect not found in " + puppetRenderer.name);
                return;
            }

            MaterialProperties materialProperties = puppetRenderer.GetComponent<MaterialProperties>();
            if (materialProperties == null)
            {
                Debug.LogError("MaterialProperties not found in " + puppetRenderer.name);
                return;
            }

            // Resetting, stopping and clearing before starting replays the tint from its beginning
            // on a reused puppet.
            tintEffect.ResetTarget(materialProperties);
            tintEffect.StopAndClear();
            tintEffect.ConfigureAndStart(materialProperties, null);
        }

        private void HidePuppets()
        {
            // Hides the whole pool, including puppets that the last call did not place.
            for (int i = 0; i < m_puppetSpriteList.Count; ++i)
            {
                m_puppetSpriteList[i].enabled = false;
            }
        }
    }
}
