/*
 * Applies a serialized list of shader property overrides to this object's Renderer through a
 * MaterialPropertyBlock every LateUpdate, so the shared material keeps its own values. Awake
 * caches the Renderer, creates the block and builds each entry's propId from its propName;
 * LateUpdate then reads the renderer's current block, writes each entry according to its type and
 * sets the block back. SetProperty and GetProperty find entries by propId, so they depend on the
 * ids built in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Also runs in the editor, so overrides show while editing a scene.
    /// </summary>
    [ExecuteInEditMode]
    public class MaterialProperties : MonoBehaviour
    {
        private Renderer                m_renderer;
        private MaterialPropertyBlock   m_materialPropertyBlock;

        [SerializeField]
        [HideInInspector]
        private string m_shaderName;

        [SerializeField]
        private List<MaterialProp> m_materialPropList = new List<MaterialProp>();

        [System.Serializable]
        public class MaterialProp
        {
            public string       displayName;
            public string       propName;
            public PropType     propType;
            /// <summary>
            /// Color and Vector use all four components; Float and Range use only x.
            /// </summary>
            public Vector4      propValue = Vector4.one;

            /// <summary>
            /// A private field without SerializeField is not serialized, so the id is rebuilt by
            /// RegeneratePropId on each Awake.
            /// </summary>
            private ObjectId    m_propId;
            public ObjectId propId
            {
                get
                {
                    return m_propId;
                }
                set
                {
                    m_propId = value;
                }
            }
        }

        public enum PropType
        {
            Color,
            Vector,
            Float,
            Range
        }

        // Use this for initialization
        void Awake()
        {
            m_renderer              = GetComponent<Renderer>();
            m_materialPropertyBlock = new MaterialPropertyBlock();

            // Must run before LateUpdate and SetProperty, which both rely on propId.
            RegeneratePropId();
        }

        void LateUpdate()
        {
            // Logs on every frame while the block is missing; the write below is skipped in that
            // case.
            if ( m_materialPropertyBlock == null )
            {
                Debug.Log( "PropertyBlock is null in \"" + this.gameObject.name + "\" game object" );
            }

            if ( m_materialPropList.Count > 0 && m_materialPropertyBlock != null )
            {
                // Reading the renderer's block first keeps values set elsewhere, because
                // SetPropertyBlock replaces the whole block.
                m_renderer.GetPropertyBlock( m_materialPropertyBlock );

                for ( int i = 0; i < m_materialPropList.Count; ++i )
                {
                    MaterialProp prop = m_materialPropList[i];
                    switch ( prop.propType )
                    {
                        case MaterialProperties.PropType.Color:
                            // Vector4 converts implicitly to Color, with x, y, z, w becoming r, g,
                            // b, a.
                            m_materialPropertyBlock.SetColor( prop.propId.Id, prop.propValue );
                            break;
                        case MaterialProperties.PropType.Vector:
                            m_materialPropertyBlock.SetVector( prop.propId.Id, prop.propValue );
                            break;
                        case MaterialProperties.PropType.Float:
                        // Range is sent like Float, e.g. propValue (0.5, 1, 1, 1) sets 0.5.
                        case MaterialProperties.PropType.Range:
                            m_materialPropertyBlock.SetFloat( prop.propId.Id, prop.propValue.x );
                            break;
                    }
                }

                m_renderer.SetPropertyBlock( m_materialPropertyBlock );
            }
        }

        public void InitPropertyList()
        {
        }

        public void SetProperty( MaterialProp materialProp )
        {
            // Matched only by propId; the stored entry's propType decides what is copied, and no
            // match means no change.
            MaterialProp storedProp = m_materialPropList.Find( item => item.propId == materialProp.propId );
            if ( storedProp != null )
            {
                switch ( storedProp.propType )
                {
                    case MaterialProperties.PropType.Color:
                    case MaterialProperties.PropType.Vector:
                        storedProp.propValue = materialProp.propValue;
                        break;
                    case MaterialProperties.PropType.Float:
                    case MaterialProperties.PropType.Range:
                        // For scalar types only x is copied, leaving the stored y, z and w
                        // untouched.
                        storedProp.propValue.x = materialProp.propValue.x;
                        break;
                }
            }
        }

        public MaterialProp GetProperty( ObjectId propId ) 
        {
            // Linear search returning the first entry with an equal propId, or null.
            for ( int i = 0; i < m_materialPropList.Count; ++i )
            {
                MaterialProp prop = m_materialPropList[i];
                if ( prop.propId == propId )
                {
                    return prop;
                }
            }

            return null;
        }


        private void RegeneratePropId()
        {
            for ( int i = 0; i < m_materialPropList.Count; ++i )
            {
                MaterialProp prop   = m_materialPropList[i];
                // The id is built from displayName with Shader usage, then SetId gets propName;
                // LateUpdate uses its Id as the property key.
                ObjectId newPropId  = new ObjectId( prop.displayName, ObjectId.Usage.Shader );
                newPropId.SetId( prop.propName );
                prop.propId         = newPropId;
            }
        }

    }
}
