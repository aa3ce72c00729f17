// Stand-in for UnityEngine.Renderer, SpriteRenderer and TrailRenderer: they hold their materials and colours; nothing is drawn.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // As in Unity, `materials` gives this renderer its own copies of the shared materials the first time it is
        // read, so a change made through it stays on this renderer and not on its clones. The copies are keyed by
        // the renderer itself, so an Instantiate that copies fields does not share them.
        private static readonly ConditionalWeakTable<Renderer, Material[]> s_Instanced = new ConditionalWeakTable<Renderer, Material[]>();

        [SerializeField] private Material[] m_Materials = { new Material { name = "Default-Material" } };

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = (Material[])(value ?? new Material[0]).Clone();
                s_Instanced.Remove(this);
            }
        }

        public Material[] materials
        {
            get
            {
                if (!s_Instanced.TryGetValue(this, out Material[] own))
                {
                    own = new Material[m_Materials.Length];
                    for (int i = 0; i < own.Length; i++)
                        own[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    m_Materials = own;
                    s_Instanced.AddOrUpdate(this, own);
                }
                return (Material[])own.Clone();
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] private Gradient m_ColorGradient = new Gradient();

        public Gradient colorGradient
        {
            get => m_ColorGradient;
            set => m_ColorGradient = value;
        }
    }

    public class TextMesh : Component
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Color m_Color = Color.white;

        public string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}
