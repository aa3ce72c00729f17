// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element's colour and its RectTransform; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
