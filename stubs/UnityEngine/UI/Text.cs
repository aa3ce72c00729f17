// Stand-in for UnityEngine.UI.Text: holds the label's text and its font settings.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private int m_ResizeTextMaxSize = 40;

        public virtual string text
        {
            get => m_Text;
            // Only stores the text; Unity also marks the label for rebuild. Null becomes empty in
            // both.
            set => m_Text = value ?? string.Empty;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public int resizeTextMaxSize
        {
            get => m_ResizeTextMaxSize;
            set => m_ResizeTextMaxSize = value;
        }
    }
}
