/*
 * Unlocks a configured sector name whenever any 2D collider enters this trigger. The system
 * instance is captured once in Start, and if none exists at that point, the trigger does nothing.
 */
using UnityEngine;

namespace Storybook
{
    public class SectorNameUnlocker : MonoBehaviour
    {
        [SerializeField]
        private ObjectId sectorNameId;
        private SectorNameSystem m_sectorNameSystem = null;

        // Start is called before the first frame update
        private void Start()
        {
            m_sectorNameSystem = SectorNameSystem.Instance;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (m_sectorNameSystem != null)
                m_sectorNameSystem.UnlockSectorName(sectorNameId);
        }

    }

} // Storybook
