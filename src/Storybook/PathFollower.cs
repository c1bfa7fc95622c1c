/*
 * Moves this GameObject, which carries a particle trail, in one of two ways. ApplyParams then
 * StartTween sends it along a three-point iTween path through a randomly bent midpoint, and iTween
 * calls OnMoveToCompleted by name when the move ends. ApplyFollowParams then StartFollow instead
 * runs a state machine in Update that chases a target GameObject with a fading side-to-side wave,
 * optionally after an awakening tween that passes an awakening point and bounces back.
 * m_FollowingArgs and m_allPoints are shared by both modes and rebuilt by each setup, and
 * Pause/Unpause freeze particles, tweens and the state machine together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class PathFollower : MonoBehaviour
    {
        /// <summary>
        /// Update advances these one step per frame: SETUP_AWAKENING, AWAKENING and
        /// WAIT_AWAKENING_CALLBACK run only when awakening was requested, then SETUP_FOLLOW leads
        /// to FOLLOW; IDLE does nothing.
        /// </summary>
        enum PathFollowState
        {
            SETUP_AWAKENING,
            AWAKENING,
            WAIT_AWAKENING_CALLBACK,
            SETUP_FOLLOW,
            FOLLOW,
            IDLE
        }

        public delegate void Action();

        private PathFollowState m_State = PathFollowState.IDLE;
        public ParticleSystem particle;
        /// <summary>
        /// iTween argument table for MoveTo, filled either by ApplyParams or by SetupAwakening;
        /// whichever ran last decides the next move.
        /// </summary>
        Hashtable m_FollowingArgs = new Hashtable();
        /// <summary>
        /// Path points reused by both setups and copied into the argument table with ToArray.
        /// </summary>
        List<Vector3> m_allPoints = new List<Vector3>();

        /// <summary>
        /// FollowerTailTime becomes the particle start lifetime while following, so the trail lasts
        /// that many seconds.
        /// </summary>
        [Header("Follow Parameters")]
        public float FollowerTailTime = 0.2f;

        /// <summary>
        /// Units per second: the follower chases the moving follow point at FollowerSpeed, while
        /// the follow point itself moves toward the target at DummySpeed.
        /// </summary>
        public float FollowerSpeed = 11.0f;
        public float DummySpeed = 12.0f;
        /// <summary>
        /// Wave frequency and height are each drawn once per ApplyFollowParams call from these
        /// min/max ranges.
        /// </summary>
        public float DummyMinWaveFrequence = 2.0f;
        public float DummyMaxWaveFrequence = 3.0f;
        public float DummyMinWaweHeight = 5.0f;
        public float DummyMaxWaweHeight = 6.0f;
        /// <summary>
        /// Seconds over which the wave amplitude falls linearly from full height to zero.
        /// </summary>
        public float DummyTimeToStopOscillate = 1.5f;
        /// <summary>
        /// Fraction of the starting distance to the target at which SetupFollow places the first
        /// follow point.
        /// </summary>
        [Range(0,1)]
        public float DummyDistanceFromFollowed = 0.45f; // 0-1
        private float m_DummyWaveFrequence;

        /// <summary>
        /// When set, StartFollow instantiates DummyPrefab and Follow moves it onto the follow point
        /// plus wave offset, making the chased point visible.
        /// </summary>
        public bool ShowDummy;
        public GameObject DummyPrefab;
        /// <summary>
        /// Point the follower chases; it moves toward the target each frame, so the follower trails
        /// behind it.
        /// </summary>
        private Vector3 m_FollowPoint;
        private float m_followTime;
        private GameObject m_Dummy;
        private float m_CurveHeight;
        private Vector3 m_NearObjToFollow;

        [Header("Awakening Parameters")]
        public float AwakeningTime = 0.4f;
        public iTween.EaseType AwakeningTweeningEffect = iTween.EaseType.easeOutCubic;
        /// <summary>
        /// How far the awakening path ends back from the awakening point, in the direction of where
        /// the awakening started.
        /// </summary>
        public float BounceBackDistance = 0.5f;


        public Vector3 StartPoint;
        public Vector3 EndPoint;
        [Header("Tween Parameters")]
        public iTween.EaseType TweeningEffect = iTween.EaseType.easeInExpo;
        public float CompletionTime;
        // Control the width of the displacement element of the path
        public float percentageWidthDisplacement = 0.5f;
        // The offset to scale the distance of the inner point of the path generated
        // in the direction orthogonal to the direction between the starting and ending points.
        public float offsetPercentage = 0.1f;
        /// <summary>
        /// Spread of the random midpoint fraction, which is drawn from percentageWidthDisplacement
        /// ± widthVariance/2 and clamped to 0..1.
        /// </summary>
        public float widthVariance = 0.4f;

        GameObject m_ObjectToFollow;
        Vector3 m_AwakeningPoint;

        bool m_particleWasPlaying;
        bool m_paused;

        /// <summary>
        /// Raised by AwakeningCompleted when the awakening tween ends; following then begins on the
        /// next Update.
        /// </summary>
        public event Action OnAwakeningComplete;

        /// <summary>
        /// Prepares a tween from startPoint to endPoint through one random midpoint; StartTween
        /// must be called afterwards for anything to move.
        /// </summary>
        public void ApplyParams(Vector3 startPoint, Vector3 endPoint, float completionTime)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            CompletionTime = completionTime;

            m_FollowingArgs.Clear();
            m_FollowingArgs["time"] = CompletionTime;
            m_FollowingArgs["easetype"] = TweeningEffect;
            // iTween invokes this method by name on the GameObject when the move ends.
            m_FollowingArgs["oncomplete"] = "OnMoveToCompleted";
            m_FollowingArgs["isLocal"] = false;

            m_allPoints.Clear();
            m_allPoints.Add(StartPoint);
            // The midpoint is computed in 2D, so it enters the path with z = 0 whatever the
            // endpoints' z values are.
            m_allPoints.Add(CalculateIntermediatePoint(StartPoint, EndPoint));
            m_allPoints.Add(EndPoint);
            m_FollowingArgs["path"] = m_allPoints.ToArray();

            var main = particle.main;
            // Particles live as long as the tween, so the trail spans the whole path.
            main.startLifetime = completionTime;
        }

        /// <summary>
        /// Snaps to the first path point and clears particles emitted at the previous location
        /// before the move begins.
        /// </summary>
        public void StartTween()
        {
            particle.Play(true);

            transform.position = m_allPoints[0];
            particle.Clear();
            
            enabled = true;

            // Any iTween already on this object is stopped so that only the new MoveTo drives the
            // position.
            iTween[] currentTweens = gameObject.GetComponents<iTween>();
            if (currentTweens != null)
            {
                foreach (var tween in currentTweens)
                {
                    iTween.Stop(gameObject);
                }
            }
            iTween.MoveTo(gameObject, m_FollowingArgs);
        }

        /// <summary>
        /// Stops emission only, letting live particles fade out, and disables Update.
        /// </summary>
        public void OnMoveToCompleted()
        {
            particle.Stop(true,ParticleSystemStopBehavior.StopEmitting);
            enabled = false;
        }

        // Calculates the intermediate points between two given points.
        private Vector2 CalculateIntermediatePoint(Vector2 startPoint, Vector2 endPoint)
        {
            // We first calculate the difference between the points
            var difference = endPoint - startPoint;

            // Then we calculate the magnitude of the difference
            // By keeping the magnitude handy we can produce scaling / widening
            // with help of percentages.
            var magnitude = difference.magnitude;

            // Next we find the perpendicular direction by flipping the component of
            // the difference unit.
            Vector2 perpendicularDirection = new Vector2(-difference.y, difference.x);

            // Randomly inverse the direction
            perpendicularDirection = Random.value < 0.5f ? perpendicularDirection : perpendicularDirection * -1.0f;

            // Lastly we normalize it to get a circular effect
            perpendicularDirection.Normalize();

            // Example: with 0.5 and variance 0.4 the range is 0.3..0.7; if 0.6 is drawn, start
            // (0,0) and end (10,0) give base (6,0), and offsetPercentage 0.1 then yields (6,1) or
            // (6,-1).
            float minimumWidthDisplacement = Mathf.Clamp01(percentageWidthDisplacement - widthVariance / 2);
            float maximumWidthDisplacement = Mathf.Clamp01(percentageWidthDisplacement + widthVariance / 2);
            // The drawn value is written back to the field, so the next call's range is centred on
            // it (0.4..0.8 after drawing 0.6).
            percentageWidthDisplacement = Random.Range(minimumWidthDisplacement, maximumWidthDisplacement);

            Vector2 displacedPointBetweenTwoPoints = new Vector2(startPoint.x, startPoint.y) + (difference * percentageWidthDisplacement);

            // The displaced point is located with percentage-width-displacement from the start point
            // Following which we create the resulting point using this angle in the direction of circular direction.
            return displacedPointBetweenTwoPoints + perpendicularDirection * offsetPercentage * magnitude;
        }

        /// <summary>
        /// Configures following but leaves the component disabled until StartFollow; the first
        /// Update after that runs either the awakening setup or the follow setup.
        /// </summary>
        public void ApplyFollowParams(Vector3 startPoint, GameObject endPoint, bool isAwakening, Vector3 awakeningPoint)
        {
            StartPoint = startPoint;
            m_ObjectToFollow = endPoint;
            m_CurveHeight = Random.Range(DummyMinWaweHeight, DummyMaxWaweHeight);
            m_DummyWaveFrequence = Random.Range(DummyMinWaveFrequence, DummyMaxWaveFrequence);
            // awakeningPoint is an offset from this object's position at the time of this call,
            // not from startPoint.
            m_AwakeningPoint = awakeningPoint + transform.position;

            var main = particle.main;
            main.startLifetime = FollowerTailTime;

            enabled = false;
            if (isAwakening)
                m_State = PathFollowState.SETUP_AWAKENING;
            else
                m_State = PathFollowState.SETUP_FOLLOW;
        }

        /// <summary>
        /// Enables Update so that the state chosen by ApplyFollowParams starts running; unlike
        /// StartTween it starts no tween itself.
        /// </summary>
        public void StartFollow()
        {
            particle.Play(true);

            if (ShowDummy)
            {
                // The dummy starts at the origin and is moved onto the follow point from the first
                // Follow frame onward.
                m_Dummy = Instantiate(DummyPrefab);
                m_Dummy.transform.position = Vector3.zero;
            }

            transform.position = StartPoint;
            particle.Clear();

            enabled = true;

            iTween[] currentTweens = gameObject.GetComponents<iTween>();
            if (currentTweens != null)
            {
                foreach (var tween in currentTweens)
                {
                    iTween.Stop(gameObject);
                }
            }          
        }

        /// <summary>
        /// Repeated calls are ignored until Unpause; while paused, Update returns at once, which
        /// freezes the follow state machine.
        /// </summary>
        public void Pause()
        {
            if (!m_paused)
            {
                // Remembered so that Unpause restarts the particle system only if it was playing
                // when paused.
                m_particleWasPlaying = particle.isPlaying;

                if (m_particleWasPlaying)
                    particle.Pause();

                iTween.Pause(gameObject);

                m_paused = true;
            }
        }

        public void Unpause()
        {
            if (m_paused)
            {
                if (m_particleWasPlaying)
                    particle.Play();

                iTween.Resume(gameObject);

                m_paused = false;
            }
        }

        /// <summary>
        /// Builds a path from the current position to the awakening point and back by
        /// BounceBackDistance. Example: at (0,0,0) with awakening point (2,0,0) and distance 0.5,
        /// the path ends at (1.5,0,0).
        /// </summary>
        private void SetupAwakening()
        {
            Vector3 followerPosition = m_AwakeningPoint;
            Vector3 dummyBouncebackPoint = (transform.position - followerPosition);
            dummyBouncebackPoint.Normalize();
            dummyBouncebackPoint *= BounceBackDistance;
            dummyBouncebackPoint += followerPosition;

            m_FollowingArgs.Clear();
            m_FollowingArgs["time"] = AwakeningTime;
            m_FollowingArgs["easetype"] = AwakeningTweeningEffect;
            // AwakeningCompleted is private but is still reached, because iTween invokes the
            // callback by name.
            m_FollowingArgs["oncomplete"] = "AwakeningCompleted";
            m_FollowingArgs["isLocal"] = false;

            m_allPoints.Clear();
            m_allPoints.Add(transform.position);
            m_allPoints.Add(followerPosition);
            m_allPoints.Add(dummyBouncebackPoint);
            m_FollowingArgs["path"] = m_allPoints.ToArray();

            particle.Clear();

            iTween[] currentTweens = gameObject.GetComponents<iTween>();
            if (currentTweens != null)
            {
                foreach (var tween in currentTweens)
                {
                    iTween.Stop(gameObject);
                }
            }
            // The tween itself is started on the next Update by StartAwakening.
            m_State = PathFollowState.AWAKENING;
        }

        public void StartAwakening()
        {
            iTween.MoveTo(gameObject, m_FollowingArgs);

            // Update now does nothing until iTween calls AwakeningCompleted.
            m_State = PathFollowState.WAIT_AWAKENING_CALLBACK;
        }

        private void AwakeningCompleted()
        {
            m_State = PathFollowState.SETUP_FOLLOW;

            if (OnAwakeningComplete != null)
                OnAwakeningComplete();
        }

        /// <summary>
        /// Places the first follow point on the line to the target, at DummyDistanceFromFollowed of
        /// the distance: from the origin with the target at (10,0,0) and 0.45, it lands at
        /// (4.5,0,0). Resetting m_followTime restarts the wave at full amplitude.
        /// </summary>
        private void SetupFollow()
        {
            m_FollowPoint = (m_ObjectToFollow.transform.position - transform.position);

            float distanceFromFollowed = Vector3.Distance(transform.position, m_ObjectToFollow.transform.position)
                * DummyDistanceFromFollowed;

            m_FollowPoint.Normalize();

            m_FollowPoint *= distanceFromFollowed;

            m_FollowPoint += transform.position;

            m_followTime = 0.0f;

            m_State = PathFollowState.FOLLOW;
        }

        /// <summary>
        /// Two-stage chase: the follow point closes on the target at DummySpeed, and the follower
        /// closes on the follow point plus the wave offset at FollowerSpeed; MoveTowards caps each
        /// step per frame so neither overshoots.
        /// </summary>
        private void Follow()
        {
            m_NearObjToFollow = CalculateNear();

            m_FollowPoint = Vector3.MoveTowards(m_FollowPoint, m_NearObjToFollow, Time.deltaTime * DummySpeed);

            m_followTime += Time.deltaTime;

            if (ShowDummy)
                m_Dummy.transform.position = m_FollowPoint + CalculateOffset();

            transform.position = Vector3.MoveTowards(transform.position, m_FollowPoint + CalculateOffset(), Time.deltaTime * FollowerSpeed);
        }

        // Offset means the left and right wave generated by spell.
        private Vector3 CalculateOffset()
        {
            // Example with DummyTimeToStopOscillate 1.5: at 0.75 s the amplitude is 0.5, and from
            // 1.5 s on it is 0, so the path straightens.
            float amplitudeFunc = Mathf.Clamp01(1.0f - m_followTime / DummyTimeToStopOscillate);

            var difference = (m_FollowPoint - m_ObjectToFollow.transform.position);
            difference.Normalize();
            // Rotating 90 degrees about z gives the in-plane direction perpendicular to the line
            // between the target and the follow point.
            Vector3 offsetDir = Quaternion.Euler(0f, 0f, 90f) * difference;
            // Cosine starts at 1, so the offset begins at full height; with frequency 2 it crosses
            // zero at 0.25 s and reaches the opposite side at 0.5 s.
            Vector3 offsetResponse = offsetDir * 
                    (Mathf.Cos(m_followTime * Mathf.PI * m_DummyWaveFrequence) 
                                        * m_CurveHeight * amplitudeFunc);

            return offsetResponse;
        }

        // Near means target's position plus a tiny offset towards the follow point.
        private Vector3 CalculateNear()
        {
            var difference = (m_FollowPoint - m_ObjectToFollow.transform.position);
            difference.Normalize();
            // Mathf.Epsilon is the smallest positive float, so the result is effectively the
            // target's own position.
            difference *= Mathf.Epsilon;
            return difference + m_ObjectToFollow.transform.position;
        }

        /// <summary>
        /// Returns the state machine to IDLE and disables Update; trail particles already emitted
        /// remain until they expire.
        /// </summary>
        public void StopFollow()
        {            
            m_State = PathFollowState.IDLE;
            // Stop(false) stops this system only, without its children.
            particle.Stop(false);
            enabled = false;
        }      

        /// <summary>
        /// Advances at most one state per frame, so setup and start steps land on separate frames.
        /// </summary>
        private void Update()
        {
            if (m_paused)
                return;

            switch (m_State)
            {
                case PathFollowState.SETUP_AWAKENING:
                    SetupAwakening();
                    break;
                case PathFollowState.AWAKENING:
                    StartAwakening();
                    break;
                case PathFollowState.WAIT_AWAKENING_CALLBACK:
                    // do nothing wait for callback
                    break;
                case PathFollowState.SETUP_FOLLOW:
                    SetupFollow();
                    break;
                case PathFollowState.FOLLOW:
                    Follow();
                    break;
                case PathFollowState.IDLE:
                    // do nothing
                    break;
            }
        }
    }
}
