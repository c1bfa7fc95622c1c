/*
 * A scene component describing one dialog speaker. It registers itself with DialogSystem on Start,
 * and Dialog and the actions read its speaker id, balloon id and color, camera and lip dummies,
 * and screen-space balloon offset. Dialog sets its speaking flag on and off as lines start and
 * end. It is removed from DialogSystem only when its public Destroy method is called.
 */
using UnityEngine;

namespace Storybook
{
    public class EntitySpeaker : MonoBehaviour, ISpeaker
    {
        [Header("Speaker Id")]
        [SerializeField]
        private ObjectId mSpeakerId;

        public GameObject CameraDummy;

        [Header("Uses tip?")]
        public bool usesTip = true;

        [Header("Is Baloon in Screen Space?")]
        public bool usesScreenSpaceCoordinates = true;

        public Vector2 BaloonDummyScreenSpace;

        public GameObject DummyLips;

        [Header("Baloon Id")]
        public ObjectId BaloonId = new ObjectId("TipBaloon", ObjectId.Usage.Animator);

        [Header("Baloon Color")]
        [SerializeField]
        public Color BaloonColor;

        private bool mIsSpeaking;

        private void Start()
        {
            // Registering in Start lets DialogSystem's Awake assign the singleton first when both
            // objects are loaded together.
            DialogSystem.Instance.AddSpeaker(this);
        }

        public void Destroy()
        {
            DialogSystem.Instance.RemoveSpeaker(this);    
        }

        public Vector4 GetBaloonColor()
        {
            // Color converts implicitly to a Vector4 holding r, g, b and a.
            return BaloonColor;
        }

        public GameObject GetCameraDummy()
        {
            return CameraDummy;
        }

        /// <summary>
        /// DialogSystem keys speakers by this id at registration, so changing it afterwards does
        /// not move the existing entry.
        /// </summary>
        public void SetSpeakerId( ObjectId speakerId )
        {
            mSpeakerId = speakerId;
        }

        public ObjectId GetSpeakerId()
        {
            return mSpeakerId;
        }

        public bool UseAbsoluteScreenSpaceCoordinates()
        {
            return usesScreenSpaceCoordinates;
        }

        public ObjectId GetBaloonId()
        {
            return BaloonId;
        }


        public GameObject GetDummyLips()
        {
            return DummyLips;
        }


        public Vector2 GetSpeechBaloonDummyScreenSpaceOffset()
        {
            return BaloonDummyScreenSpace;
        }

        public void SetIsSpeaking(bool isSpeaking)
        {
            mIsSpeaking = isSpeaking;
        }

        public bool IsSpeaking()
        {
            return mIsSpeaking;
        }


        public bool HasTip()
        {
            return usesTip;
        }
    }
}
