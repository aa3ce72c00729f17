// Stand-in for UnityEngine.Material: a named placeholder that keeps the textures and colours set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        /// <summary>
        /// A material with no shader; Unity's Material constructors take a shader or a source
        /// material.
        /// </summary>
        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
