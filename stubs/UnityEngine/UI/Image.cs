// Stand-in for UnityEngine.UI.Image: holds its sprite, fill amount and image type.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        // The size of the sprite's texture; a placeholder sprite without one leaves the size as it is.
        public override void SetNativeSize()
        {
            if (m_Sprite == null || m_Sprite.texture == null) return;
            RectTransform rt = rectTransform;
            if (rt != null) rt.sizeDelta = new Vector2(m_Sprite.texture.width, m_Sprite.texture.height);
        }
    }
}
