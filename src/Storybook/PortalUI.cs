/*
 * Shows and hides the in-world labels of one portal: previous and next indicators, an exit label
 * and the localized name of the portal's current destination. Awake hides everything and applies
 * the localized font, Start fills the exit text and keeps its sprite asset matched to the active
 * input device, and EnableUI and DisableUI switch the elements on or off through a visibility
 * flag.
 */
using UnityEngine;
using TMPro;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PortalUI
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to manage the portal UI
    /// </summary>
    public class PortalUI : MonoBehaviour
    {
        [Header("References")]
        public Portal portal;

        [Header("UI Elements")]
        [Tooltip("Game object associated to the next page indicator")]
        public GameObject indicatorNext;
        [Tooltip("Game object associated to the previous page indicator")]
        public GameObject indicatorPrev;
        [Tooltip("Text associated to the exit button, be sure that the z scale (also in parents) is different than zero")]
        public TextMeshPro indicatorExit;
        [Tooltip("Text associated to the location name, be sure that the z scale (also in parents) is different than zero")]
        public TextMeshPro locationName;

        [Header("Element text id")]
        [Tooltip("Id of the localized string associated to the exit indicator")]
        public ObjectId exitStringId;

        #region public methods        
        public void EnableUI()
        {
            ShowPortalUI();
        }

        public void DisableUI()
        {
            HidePortalUI();
        }
        #endregion

        #region MonoBehaviour        
        /// <summary>
        /// HidePortalUI acts only while m_UIActive is true, and the flag starts true, so this first
        /// call disables every element and leaves the flag false.
        /// </summary>
        void Awake()
        {
            HidePortalUI();

            // When no font asset is returned, both texts keep the font already set on them.
            TMP_FontAsset fontAsset = LocalizationSystem.Instance.GetFontAsset();
            if (fontAsset != null)
            {
                indicatorExit.font = fontAsset;
                locationName.font = fontAsset;
            }

        }

        // Use this for initialization
        void Start()
        {
            indicatorExit.text = LocalizationSystem.Instance.GetLocalizedString(exitStringId);
            locationName.text = string.Empty;

            InputReader inputReader = InputReader.Instance;
            inputReader.SubscribeToInputDeviceBehaviourChangeEvent(InputDeviceBehaviourChangeEvent);

            // Called once right away so the exit sprite matches the current device before any
            // change event arrives.
            InputDeviceBehaviourChangeEvent(inputReader.GetInputDeviceBehaviour());
        }

        void OnDestroy()
        {
            InputReader inputReader = InputReader.Instance;
            inputReader.UnsubscribeInputDeviceBehaviourChangeEvent(InputDeviceBehaviourChangeEvent);
        }
        #endregion

        #region private methods        
        /// <summary>
        /// Does nothing while already shown, so the indicators and name are refreshed only after a
        /// hide. With a single destination both the first and last checks hold and both arrows stay
        /// hidden.
        /// </summary>
        void ShowPortalUI()
        {
            if (!m_UIActive)
            {
                bool isPrevVisible = true;
                bool isNextVisible = true;

                // first one check
                if (portal.IsCurrentDestinationTheFirst())
                {
                    isPrevVisible = false;
                }

                // last one check
                if (portal.IsCurrentDestinationTheLastOne())
                {
                    isNextVisible = false;
                }

                indicatorPrev.SetActive(isPrevVisible);
                indicatorNext.SetActive(isNextVisible);
                indicatorExit.gameObject.SetActive(true);

                // location name
                ObjectId locationNameId = portal.GetCurrentDestination().locationNameId;
                locationName.text = LocalizationSystem.Instance.GetLocalizedString(locationNameId);
                locationName.gameObject.SetActive(true);

                m_UIActive = true;
            }
        }

        void HidePortalUI()
        {
            if (m_UIActive)
            {
                indicatorNext.SetActive(false);
                indicatorPrev.SetActive(false);
                indicatorExit.gameObject.SetActive(false);
                locationName.gameObject.SetActive(false);

                m_UIActive = false;
            }
        }

        /// <summary>
        /// The sprite asset supplies the inline sprites TextMeshPro draws in the exit text, taken
        /// from the input device data for the given behaviour.
        /// </summary>
        void InputDeviceBehaviourChangeEvent(InputDeviceBehaviour inputDeviceBehaviour)
        {
            InputDevice inputDevice = GameDB.Instance.InputDevice;
            indicatorExit.spriteAsset = inputDevice.GetSpriteAsset(inputDeviceBehaviour);
        }

        /// <summary>
        /// Tracks whether the elements are shown; ShowPortalUI and HidePortalUI each act only when
        /// the flag is about to change.
        /// </summary>
        private bool m_UIActive = true;
        #endregion
    }
}//end namespace
