/*
 * A ScriptableObject with the ordered credits entries that CreditsUI shows by index and loops
 * through. Each entry holds a localized text id, a font size with a default of 36, a bold flag,
 * and a flag for version-number lines. The entry data is read-only through properties, while
 * Entries exposes the list itself.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/CreditsUI")]
    public class CreditsUI_DB : ScriptableObject
    {
        [Serializable]
        public class EntryData
        {
            [SerializeField]
            private bool m_bold = false;
            /// <summary>
            /// Passed to CreditsItem.SetText together with the text id.
            /// </summary>
            [SerializeField]
            private bool m_isVersionNumber = false;
            [SerializeField]
            private ObjectId m_textId;
            [SerializeField]
            private float m_fontSize = 36;

            public ObjectId TextId{get {return m_textId;}}
            public float FontSize{get {return m_fontSize;}}
            public bool Bold{get {return m_bold;}}
            public bool IsVersionNumber{get {return m_isVersionNumber;}}
        }

        [SerializeField]
        private List<EntryData> m_entries = new List<EntryData>();

        public List<EntryData> Entries{get {return m_entries;}}
    }
}
