/*
 * Detects characters pinned under terrain while the formation stands on ground and, after a delay,
 * moves them sideways past the obstacle. Each physics step finds the lowest grounded character and
 * collects the characters that touch a ceiling well below it. It then probes the space between
 * them for one terrain collider. A timer grows while both are found and resets otherwise. Once the
 * timer passes stuckTime, each stuck character is moved horizontally beyond that collider,
 * provided a raycast to the new spot hits no terrain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class StuckSolver {

        [Tooltip ("After this time this logic will try to unblock the stucked characters")]
        public float stuckTime = 0.3f;

        [Tooltip ("Width of the box used to detect the blocking object")]
        public float blockingObjWidth = 0.5f;

        [Tooltip ("Vertical distance threshold consider a character stucked")]
        public float heightThreshold = 0.7f;

        private Vector2 m_blockingObjTestBoxSize;
        /// <summary>
        /// These are one-slot buffers, so the overlap query and each ray query report at most one
        /// collider.
        /// </summary>
        private Collider2D[] m_blockingObjResult = new Collider2D[1];
        private RaycastHit2D[] m_raycastHitResult = new RaycastHit2D[1];

        private int m_detectedBlockingObjCount;
        private List<Character> m_stuckedCharaList = new List<Character> ();

        private float m_stuckedTimer;

        public void SetupStuckSolver (IFormation formation) {
            // Presizes the list to the character count, which is the most it can hold, so filling
            // it during the physics step does not grow it.
            m_stuckedCharaList.Capacity = formation.GetCharacterCount ();
        }

        public void FixedUpdate (IFormation formation) {
            if (formation.IsFormationOnGround ()) {
                int characterCount = formation.GetCharacterCount ();
                Character lowestOnGroundChara = null;

                lowestOnGroundChara = GetLowestOnGroundChara (formation, characterCount);

                if (lowestOnGroundChara != null) {
                    LookForStuckedCharaAndBlockingObj (formation, characterCount, lowestOnGroundChara);

                    // The timer adds fixedDeltaTime only while stuck characters and a blocker are
                    // both present. It is not reset after solving, so SolveStuck runs again on
                    // every step while the condition holds.
                    if (m_stuckedCharaList.Count > 0 && m_detectedBlockingObjCount > 0) {
                        m_stuckedTimer += Time.fixedDeltaTime;
                    } else {
                        m_stuckedTimer = 0.0f;
                    }

                    if (m_stuckedTimer > stuckTime) {
                        SolveStuck (formation, lowestOnGroundChara);
                    }
                } else {
                    m_stuckedTimer = 0.0f;
                }

            } else {
                m_stuckedTimer = 0.0f;
            }
        }

        private Character GetLowestOnGroundChara (IFormation formation, int characterCount) {
            float lowestY = float.PositiveInfinity;
            Character lowestOnGroundChara = null;
            for (int i = 0; i < characterCount; i++) {
                Character charaInSlot = formation.GetCharacterInSlot (i);

                // Characters touching a ceiling are excluded; with no candidate the method returns
                // null, and FixedUpdate resets the timer.
                if (charaInSlot.IsOnGround && !charaInSlot.IsOnCeil) {
                    if (lowestY > charaInSlot.transform.position.y) {
                        lowestY = charaInSlot.transform.position.y;
                        lowestOnGroundChara = charaInSlot;
                    }
                }

            }

            return lowestOnGroundChara;
        }      

        private void LookForStuckedCharaAndBlockingObj (IFormation formation, int characterCount, Character lowestOnGroundChara) {
            m_stuckedCharaList.Clear ();
            m_detectedBlockingObjCount = 0;

            float lowestY = lowestOnGroundChara.transform.position.y;

            // The terrain mask comes from slot 0 and is used for the probe.
            Character mockChara = formation.GetCharacterInSlot (0);
            LayerMask terrainLayer = mockChara.terrainLayer;

            for (int i = 0; i < characterCount; i++) {
                Character charaInSlot = formation.GetCharacterInSlot (i);
                // This is positive when the character is below the lowest grounded one: a lowest y
                // of 2 and a character y of 1 give 1, which is above the 0.7 threshold.
                float heightDiff = lowestY - charaInSlot.transform.position.y;

                if (charaInSlot.IsOnCeil && heightDiff > heightThreshold) {
                    // Only the first stuck character is probed; later ones are added to the list
                    // without a probe.
                    if (m_detectedBlockingObjCount == 0) {
                        // The box is axis-aligned and centred between the two characters. It is
                        // blockingObjWidth wide and as tall as their full distance apart, not only
                        // the vertical gap.
                        Vector2 middlePoint = (Vector2) (lowestOnGroundChara.transform.position + charaInSlot.transform.position) * 0.5f;
                        float dir = (charaInSlot.transform.position - lowestOnGroundChara.transform.position).magnitude;
                        m_blockingObjTestBoxSize.Set (blockingObjWidth, dir);

                        m_detectedBlockingObjCount = Physics2D.OverlapBoxNonAlloc (middlePoint, m_blockingObjTestBoxSize, 0.0f, m_blockingObjResult, terrainLayer);
                    }

                    m_stuckedCharaList.Add (charaInSlot);
                }
            }
        }

        private void SolveStuck (IFormation formation, Character onGroundChara) {
            if (m_stuckedCharaList.Count > 0 && m_detectedBlockingObjCount > 0) {
                Debug.Log ("Stuck solver activated");
                Collider2D blockingObj = m_blockingObjResult[0];
                Bounds bounds = blockingObj.bounds;

                float newPositionX = 0.0f;
                // Stuck characters go to the side where the grounded character stands: bounds x
                // 2..4 (centre 3) with the grounded character at x 5 give a target x of 4 + 0.5 =
                // 4.5.
                if (onGroundChara.transform.position.x > bounds.center.x) {
                    newPositionX = bounds.max.x + blockingObjWidth;
                } else {
                    newPositionX = bounds.min.x - blockingObjWidth;
                }

                for (int i = 0; i < m_stuckedCharaList.Count; i++) {
                    Character stuckedChara = m_stuckedCharaList[i];
                    Rigidbody2D rigidBody = stuckedChara.RigidBody;

                    Vector2 newPosition = rigidBody.position;
                    newPosition.Set (newPositionX, newPosition.y);

                    Vector2 raycastDiff = newPosition - rigidBody.position;
                    float dist = raycastDiff.magnitude;

                    // Each character moves only if a ray along its horizontal path hits no
                    // terrain, and its y is kept.
                    int hitCount = Physics2D.RaycastNonAlloc (rigidBody.position, raycastDiff / dist, m_raycastHitResult, dist, (int) stuckedChara.terrainLayer);

                    if (hitCount == 0) {
                        rigidBody.position = newPosition;
                    }
                }
            }
        }
    }
}
