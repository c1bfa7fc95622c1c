/*
 * Shows the interaction or stop icon for a SpecialArea; it stays disabled until enter, then each
 * Update picks the icon from the area's state, and exit hides it.
 */
using UnityEngine;

namespace Storybook
{
    public class SpecialAreaIcon : MonoBehaviour
    {
        public SpecialArea specialArea;
        public InteractionIcon specialAreaInteractionIcon;

        private void Start()
        {
            specialAreaInteractionIcon.Init();
            // Turning the component off here also triggers OnDisable, which forwards to the icon.
            enabled = false;
        }

        private void OnDestroy()
        {
            specialAreaInteractionIcon.Shutdown();
        }

        // Update is called once per frame
        void Update()
        {
            if (specialArea.SpecialAreaActivated)
            {
                specialAreaInteractionIcon.Hide();
            }
            else
            {
                // The stop icon shows whenever the area is unusable or unselected, so the next
                // branch runs only when it is usable and selected; CanBeUsed needs the brigade set
                // on entry.
                if (!specialArea.CanBeUsed() || !specialArea.SpecialAreaSelected)
                {
                    specialAreaInteractionIcon.ShowStopIcon();
                }
                else if (specialArea.SpecialAreaSelected)
                {
                    specialAreaInteractionIcon.ShowInteractionIcon();
                }
            }            
        }

        public void OnSpecialAreaTriggerEnter()
        {
            enabled = true;
        }

        public void OnSpecialAreaTriggerExit()
        {
            enabled = false;
            specialAreaInteractionIcon.Hide();
        }

        private void OnDisable()
        {
            specialAreaInteractionIcon.OnDisable();
        }
    }
}
