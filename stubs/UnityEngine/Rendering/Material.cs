// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (Unity is absent): shader names and property values kept and readable; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader by name; Find always answers, a missing shader being a blank placeholder with that name.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        public static Shader Find(string name)
        {
            Shader shader;
            // Unity's Shader.Find returns null for a name it does not know; this stub instead
            // makes a blank shader and caches it under the name, so each later Find for that name
            // returns the same object. A null name is treated as the empty name.
            if (!s_shaders.TryGetValue(name ?? "", out shader) || shader == null)
            {
                shader = new Shader { name = name ?? "" };
                EngineLoop.Register(shader);
                s_shaders[name ?? ""] = shader;
            }
            return shader;
        }
    }

    /// <summary>Property values by id, as a material or a property block holds them (colors and vectors share a slot).</summary>
    internal class ShaderProperties
    {
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Object> textures = new Dictionary<int, Object>();

        public bool IsEmpty
        {
            get { return floats.Count == 0 && vectors.Count == 0 && textures.Count == 0; }
        }

        public bool Has(int id)
        {
            return floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);
        }

        public void Clear()
        {
            floats.Clear();
            vectors.Clear();
            textures.Clear();
        }

        public void CopyFrom(ShaderProperties other)
        {
            Clear();
            foreach (KeyValuePair<int, float> p in other.floats)
            {
                floats[p.Key] = p.Value;
            }
            foreach (KeyValuePair<int, Vector4> p in other.vectors)
            {
                vectors[p.Key] = p.Value;
            }
            foreach (KeyValuePair<int, Object> p in other.textures)
            {
                textures[p.Key] = p.Value;
            }
        }

        public float GetFloat(int id)
        {
            float v;
            return floats.TryGetValue(id, out v) ? v : 0.0f;
        }

        public Vector4 GetVector(int id)
        {
            Vector4 v;
            return vectors.TryGetValue(id, out v) ? v : Vector4.zero;
        }

        public Object GetTexture(int id)
        {
            Object t;
            return textures.TryGetValue(id, out t) ? t : null;
        }
    }

    public class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_properties = new ShaderProperties();

        public bool isEmpty
        {
            get { return m_properties.IsEmpty; }
        }

        public void Clear()
        {
            m_properties.Clear();
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_properties.floats[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_properties.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_properties.vectors[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_properties.textures[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_properties.GetFloat(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_properties.GetVector(nameID); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_properties.GetVector(nameID); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_properties.GetTexture(nameID) as Texture; }
    }

    public class Material : Object
    {
        private static readonly int s_colorId = Shader.PropertyToID("_Color");

        private readonly ShaderProperties m_properties = new ShaderProperties();
        private readonly HashSet<string> m_keywords = new HashSet<string>();
        private Shader m_shader;
        private int m_renderQueue = -1;

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : "";
            EngineLoop.Register(this);
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            name = source.name;
            m_renderQueue = source.m_renderQueue;
            CopyPropertiesFromMaterial(source);
            EngineLoop.Register(this);
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public Color color
        {
            get { return GetColor(s_colorId); }
            set { SetColor(s_colorId, value); }
        }

        /// <summary>-1 means the shader's queue (2000, geometry, for a shader the stand-in knows nothing of).</summary>
        public int renderQueue
        {
            get { return m_renderQueue < 0 ? 2000 : m_renderQueue; }
            set { m_renderQueue = value; }
        }

        /// <summary>
        /// Unity's shaderKeywords also has a setter; this stub can only read it. Each read gives a
        /// new array in the hash set's order, and keywords change only through EnableKeyword and
        /// DisableKeyword.
        /// </summary>
        public string[] shaderKeywords
        {
            get { return new List<string>(m_keywords).ToArray(); }
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_properties.floats[nameID] = value; }
        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { m_properties.floats[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_properties.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_properties.vectors[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_properties.textures[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_properties.GetFloat(nameID); }
        public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return (int)m_properties.GetFloat(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_properties.GetVector(nameID); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_properties.GetVector(nameID); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_properties.GetTexture(nameID) as Texture; }

        /// <summary>The stand-in's shaders declare nothing, so a property exists once a value was set.</summary>
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Unity's HasProperty answers from the shader's declared properties, so a property the
        /// shader declares but nobody set is true there and false here.
        /// </summary>
        public bool HasProperty(int nameID) { return m_properties.Has(nameID); }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_properties.CopyFrom(mat.m_properties);
            m_keywords.Clear();
            m_keywords.UnionWith(mat.m_keywords);
        }
    }
}
