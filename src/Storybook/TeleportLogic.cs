/*
 * Teleports the formation a set distance in the direction of a stick push, shortened so it does
 * not cross blocking layers or end overlapping solid objects. SetupTeleportLogic must run first:
 * it caches the formation, its static box size and its trigger collider, sizes the hit buffers and
 * looks up the special. Update tries one teleport per push. It sweeps the formation's box to find
 * a stop point, then refines that point against overlap objects while ignoring one-way bodies. A
 * successful use fires PRE_TELEPORT, calls SetOneWay(true) on the overlapped one-way bodies, moves
 * the formation, runs the triggers crossed on the way and fires POST_TELEPORT. A distance that is
 * too short shows the fail overlay instead.
 */
using UnityEngine;
using Storybook.Triggers;
using System;

namespace Storybook {
    [System.Serializable]
    public class TeleportLogic {

        public enum TeleportState {
            PRE_TELEPORT,
            POST_TELEPORT
        }

        [Tooltip ("ID of the teleport skill")]
        public ObjectId teleportSpecialId = new ObjectId ("Teleport special id", ObjectId.Usage.Animator); 

        [Tooltip ("Distance between the current brigade position and the teleport destination point")]
        public float teleportDistance;

        [Tooltip ("Minimum distance to perform the teleportation")]
        public float distanceThreshold;

        [Tooltip ("Layers of objects that cannot be crossed")]
        public LayerMask stopLayer;
        [Tooltip ("Layers of objects that can be crossed but that will modify the teleport destination point in case of overlap")] 
        public LayerMask notOverlapObjectsLayer;
        [Tooltip ("Layer of the trigger that will be activated if crossed")]
        public LayerMask triggerLayer;

        [Header ("Debug")]
        public bool debugStartEndCast;
        public bool debugStopLayerCast;
        public bool debugNotOverlapCast;
        public bool debugTriggerActivation;

        [Header ("Formation trigger objects")]
        [Tooltip ("Max number of trigger that will be activated by the teleport if crossed")]
        public int formationTriggerActivationCount = 5;

        [System.NonSerialized] private Vector2 m_formationStaticSize;
        [System.NonSerialized] private Vector2 m_formationStaticHalfSize;
        /// <summary>
        /// Edge detector: a teleport is tried only on the first frame of a push, and held input
        /// does nothing more until it is released.
        /// </summary>
        [System.NonSerialized] private bool m_tryTeleportInPreviousFrame;
        [System.NonSerialized] private ISpecial m_teleportSpecial;
        [System.NonSerialized] private IFormation m_formation;
        [System.NonSerialized] private IFormationConfiguration m_formationConfiguration;
        [System.NonSerialized] private Collider2D m_formationCollider;
        /// <summary>
        /// Every cast shares this buffer and overwrites it, so its hits must be read before the
        /// next cast.
        /// </summary>
        [System.NonSerialized] private RaycastHit2D[] m_boxcastResult;

        /// <summary>
        /// One-way bodies found in the last overlap test at the target, filled by CollectOneWay.
        /// </summary>
        [System.NonSerialized] private OneWayBody[] m_oneWayBody;

        private EventPublisher<TeleportState> m_teleportEvent = new EventPublisher<TeleportState> (10);

        public void SubscribeToTeleportEvent (ListenerMethod<TeleportState> stateEventDelegate) {
            if (m_teleportEvent.ContainsListenerMethod (stateEventDelegate)) {
                return;
            }

            m_teleportEvent.AddListenerMethod (stateEventDelegate);
        }

        public void UnsubscribeFromTeleportEvent (ListenerMethod<TeleportState> stateEventDelegate) {
            m_teleportEvent.RemoveListenerMethod (stateEventDelegate);
        }

        public void SetupTeleportLogic (IFormation formation) {
            m_formation = formation;
            m_formationConfiguration = m_formation.GetFormationConfiguration ();
            m_formationStaticSize = m_formationConfiguration.GetStaticFormationSize ();
            m_formationCollider = m_formationConfiguration.FormationTrigger;

            m_formationStaticHalfSize = m_formationStaticSize * 0.5f;
            m_boxcastResult = new RaycastHit2D[formationTriggerActivationCount];

            m_oneWayBody = new OneWayBody[formationTriggerActivationCount];

            m_formation.AddSpecial (teleportSpecialId);
            SpecialManager specialManager = Brigade.SpecialManager;
            if (specialManager != null) {
                m_teleportSpecial = specialManager.GetSpecialById (teleportSpecialId);
            }
        }

        public void Update (float horizontalActivation, float verticalActivation) {
            if (m_teleportSpecial != null && m_teleportSpecial.IsUnlocked ()) {
                // Either axis beyond 0.5 counts as a push. The direction checks go right, left,
                // up, then down, so a diagonal push goes sideways.
                bool activation = Mathf.Abs (horizontalActivation) > 0.5f || Mathf.Abs (verticalActivation) > 0.5f;

                if (activation) {
                    float diffToOrigin = 0.0f;
                    if (!m_tryTeleportInPreviousFrame) {
                        // diffToOrigin is the distance from the formation position to the leading
                        // face of its box: half the width sideways, the full height upward and
                        // zero downward.
                        Vector2 direction = Vector2.right;
                        if (horizontalActivation > 0.5f) {
                            direction = Vector2.right;
                            diffToOrigin = m_formationStaticHalfSize.x;
                        } else if (horizontalActivation < -0.5f) {
                            direction = Vector2.left;
                            diffToOrigin = m_formationStaticHalfSize.x;
                        } else if (verticalActivation > 0.5f) {
                            direction = Vector2.up;
                            diffToOrigin = m_formationStaticSize.y;
                        } else if (verticalActivation < -0.5f) {
                            direction = Vector2.down;
                            diffToOrigin = 0;
                        }

                        Vector2 originPosition = (Vector2) m_formation.GetFormationPosition ();
                        float dist = teleportDistance;
                        // The teleport starts from the full teleportDistance, and the casts below
                        // can only shorten it.
                        Vector2 teleportTarget = originPosition + direction * dist;
                        Vector2 boxOrigin = originPosition;
                        // The position is treated as the box's bottom centre, so the box centre is
                        // raised by half its height.
                        boxOrigin.Set (boxOrigin.x, boxOrigin.y + m_formationStaticHalfSize.y);

                        // Sweeps a box at 98% of the formation's size along the path, up to
                        // teleportDistance, against layers that may not be crossed.
                        int hitCount = TeleportBoxcast (boxOrigin, m_formationStaticSize * 0.98f, 0.0f, direction, m_boxcastResult, dist, stopLayer, Color.green, debugStopLayerCast);

                        if (hitCount > 0) {
                            Bounds colliderSizeBounds = new Bounds (boxOrigin, m_formationStaticSize);
                            // A stop hit inside the starting box leaves no room, so the distance
                            // is zero. Otherwise the distance is the hit's projection on the
                            // direction minus diffToOrigin: from origin (0, 0) moving right with
                            // half width 1, a hit at x 6 gives distance 5 and target (5, 0).
                            if (colliderSizeBounds.Contains (m_boxcastResult[0].point)) {
                                dist = 0.0f;
                                teleportTarget = originPosition + direction * dist;
                            } else {
                                dist = Mathf.Abs (Vector2.Dot (m_boxcastResult[0].point - originPosition, direction)) - diffToOrigin;
                                teleportTarget = originPosition + direction * dist;
                            }
                        }

                        int overlappedOneWayBodies = 0;
                        // Each pass tests the box at the target with a zero-length cast, which is
                        // an overlap test, and one-way bodies do not count as overlap. The loop
                        // repeats while the last cast reported more than one hit and the distance
                        // stays above distanceThreshold; a clear target ends it with hitCount 0.
                        do {
                            Vector2 teleportBoxOrigin = teleportTarget;
                            teleportBoxOrigin.Set (teleportBoxOrigin.x, teleportBoxOrigin.y + m_formationStaticHalfSize.y);

                            hitCount = TeleportBoxcast (teleportBoxOrigin, m_formationStaticSize * 0.98f, 0.0f, direction, m_boxcastResult, 0.0f, notOverlapObjectsLayer, Color.yellow, debugNotOverlapCast);

                            overlappedOneWayBodies = CollectOneWay (hitCount, m_boxcastResult);

                            hitCount = hitCount - overlappedOneWayBodies;
                            // When solid objects remain, this sweeps from the start to the current
                            // distance and pulls the target back to the last non-one-way hit, less
                            // diffToOrigin.
                            if (hitCount > 0) {
                                hitCount = TeleportBoxcast (boxOrigin, m_formationStaticSize * 0.98f, 0.0f, direction, m_boxcastResult, dist, notOverlapObjectsLayer, Color.red, debugNotOverlapCast);
                                if (hitCount > 0) {
                                    dist = Mathf.Abs (Vector2.Dot (GetLastNotOnewayObjHit (hitCount, m_boxcastResult).point - originPosition, direction)) - diffToOrigin;
                                    teleportTarget = originPosition + direction * dist;
                                }
                            }
                        } while (hitCount > 1 && dist > distanceThreshold);

                        // The distance must be strictly above distanceThreshold; otherwise no use
                        // is spent and the fail overlay appears at the starting position with the
                        // collider's z rotation.
                        if (dist > distanceThreshold) {

                            
                            // If TryUse refuses, nothing happens and no overlay is shown.
                            if (m_teleportSpecial.TryUse ()) {
                                m_teleportEvent.FireEvent(TeleportState.PRE_TELEPORT);
                                // The one-way bodies from the final overlap test get
                                // SetOneWay(true) before the move.
                                EnableOverlappingOneWay (overlappedOneWayBodies, m_oneWayBody);

                                UnityEngine.Profiling.Profiler.BeginSample ("Teleport");
                                m_formation.MoveFormationTo (teleportTarget, true);
                                UnityEngine.Profiling.Profiler.EndSample ();
                                UnityEngine.Profiling.Profiler.BeginSample ("Triggger Activate");
                                // Triggers are swept from the original box over the final
                                // distance, after the formation has moved.
                                ActivateCrossedTriggers (boxOrigin, m_formationStaticSize * 0.98f, 0.0f, direction, m_boxcastResult, dist);
                                UnityEngine.Profiling.Profiler.EndSample ();
                                m_teleportEvent.FireEvent(TeleportState.POST_TELEPORT);
                            }
                        } else {
                            FormationFailOverlay formationFailOverlay = m_formation.GetFormationManager ().brigade.FormationFailOverlayReference;
                            formationFailOverlay.ShowFailOverlay (m_formationConfiguration, originPosition, m_formationCollider.transform.rotation.eulerAngles.z);
                        }

                    }
                    m_tryTeleportInPreviousFrame = true;
                } else {
                    m_tryTeleportInPreviousFrame = false;
                }
            } else {
                m_tryTeleportInPreviousFrame = false;
            }
        }

        public void ResetLogic () {
            // Clearing the edge flag lets a push that is still held teleport on the next Update.
            m_tryTeleportInPreviousFrame = false;
        }

        /// <summary>
        /// Wraps Physics2D.BoxCastNonAlloc. The returned count is capped by the length of results,
        /// and a distance of 0 tests only the box at origin.
        /// </summary>
        private int TeleportBoxcast (Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, Color color, bool debugDraw) {
            int hitCount = Physics2D.BoxCastNonAlloc (origin, size, angle, direction, results, distance, layerMask);

            return hitCount;
        }

        private void ActivateCrossedTriggers (Vector2 boxCenter, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance) {
            int triggerHitCount = TeleportBoxcast (boxCenter, size, angle, direction, results, distance, triggerLayer, Color.cyan, debugTriggerActivation);

            for (int i = 0; i < triggerHitCount; i++) {
                bool triggerActivated = false;
                Collider2D hitCollider = results[i].collider;
                // Colliders that the formation collider already touches are skipped.
                if (!m_formationCollider.IsTouching (hitCollider)) {
                    HiddenTrigger hiddenTrigger = hitCollider.GetComponent<HiddenTrigger> ();
                    if (hiddenTrigger != null) {
                        // A crossed HiddenTrigger gets a full enter, stay and exit sequence, with
                        // an Update after each call, all within this frame.
                        hiddenTrigger.OnTriggerEnter2D (m_formationCollider);
                        hiddenTrigger.Update ();
                        hiddenTrigger.OnTriggerStay2D (m_formationCollider);
                        hiddenTrigger.Update ();
                        hiddenTrigger.OnTriggerExit2D (m_formationCollider);
                        hiddenTrigger.Update ();
                        triggerActivated = true;
                    }

                    // One collider can carry several of these components, and each one found is
                    // handled.
                    RespawnPoint respawnPoint = hitCollider.GetComponent<RespawnPoint> ();
                    if (respawnPoint != null) {
                        respawnPoint.TryActivate ();
                        triggerActivated = true;
                    }

                    SoundEventParameterTrigger soundTrigger = hitCollider.GetComponent<SoundEventParameterTrigger> ();
                    if (soundTrigger != null) {
                        soundTrigger.OnTriggerEnter2D (m_formationCollider);
                        soundTrigger.OnTriggerExit2D (m_formationCollider);
                        triggerActivated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes matches into m_oneWayBody rather than the passed array, packed from index 0. They
        /// always fit, because overlapCount cannot exceed the hit buffer, which has the same
        /// length.
        /// </summary>
        private int CollectOneWay (int overlapCount, RaycastHit2D[] boxcastResult) {

            int overlapedOneWayCount = 0;
            for (int i = 0; i < overlapCount; i++) {
                Collider2D overlapCollider = boxcastResult[i].collider;
                OneWayBody overlapedOneWayBody = overlapCollider.gameObject.GetComponent<OneWayBody> ();
                if (overlapedOneWayBody != null) {
                    m_oneWayBody[overlapedOneWayCount++] = overlapedOneWayBody;
                }
            }

            return overlapedOneWayCount;
        }

        private void EnableOverlappingOneWay (int overlapOnewayCount, OneWayBody[] overlappingOneway) {
            for (int i = 0; i < overlapOnewayCount; i++) {
                overlappingOneway[i].SetOneWay (true);
            }
        }

        /// <summary>
        /// Walks the hits from last to first and returns the first one whose collider has no
        /// OneWayBody. Hits [wall, one-way, one-way] return the wall, and if every hit is one-way,
        /// hit 0 is returned.
        /// </summary>
        private RaycastHit2D GetLastNotOnewayObjHit (int overlapCount, RaycastHit2D[] boxcastResult) {

            int notOnewayHitIndex = overlapCount - 1;
            RaycastHit2D notOnewayObjHit = boxcastResult[notOnewayHitIndex];
            for (int i = notOnewayHitIndex; i >= 0; i--) {
                notOnewayObjHit = boxcastResult[i];

                Collider2D overlapCollider = notOnewayObjHit.collider;
                OneWayBody overlapedOneWayBody = overlapCollider.gameObject.GetComponent<OneWayBody> ();
                if (overlapedOneWayBody == null) {
                    return notOnewayObjHit;
                }
            }

            return notOnewayObjHit;
        }

    }

}
