using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    // The purpose of this class is to allow the serialization of the guid
    public class SavableUID
    {
        // Private members:
        [SerializeField]
        private byte[] uidAsByteArray;
        private System.Guid       m_guid;
        private bool              m_converted;

        /// <summary>
        /// Converted once and cached. With no bytes it returns Guid.Empty and tries again on the
        /// next call. The array must hold exactly 16 bytes.
        /// </summary>
        public System.Guid GetGuid()
        {
            if (!m_converted && uidAsByteArray != null)
            {
                m_guid = new System.Guid(uidAsByteArray);
                m_converted = true;
            }
            return m_guid;
        }
    }
}
