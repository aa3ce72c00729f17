// Stands in for UnityEngine.RectTransform: anchors, pivot, size and anchored position over a Transform.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        internal bool m_IsRect;     // asked for as a RectTransform (a UI object): its rectangle counts for its children
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            // Setting the size moves nothing else, so a child keeps its local position and its
            // anchoredPosition shifts; Unity instead keeps children's anchored positions and moves
            // them with their anchors.
            set => m_SizeDelta = value;
        }

        // The parent's rectangle size (zero when the parent is not a RectTransform).
        Vector2 ParentSize
        {
            get
            {
                if (m_Parent is RectTransform p && p.m_IsRect) return p.Size;
                return new Vector2(0f, 0f);
            }
        }

        Vector2 Size
        {
            get
            {
                Vector2 ps = ParentSize;
                return new Vector2(m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * ps.x,
                                   m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * ps.y);
            }
        }

        // Where, in the parent's local space, the anchored position is measured from.
        Vector2 AnchorReference
        {
            get
            {
                Vector2 ps = ParentSize;
                Vector2 pp = m_Parent is RectTransform p && p.m_IsRect ? p.m_Pivot : new Vector2(0.5f, 0.5f);
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2((ax - pp.x) * ps.x, (ay - pp.y) * ps.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                m_LocalPosition = new Vector3(value.x + r.x, value.y + r.y, m_LocalPosition.z);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                Vector2 a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                anchoredPosition = new Vector2(a.x + d.x * (1f - m_Pivot.x), a.y + d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                Vector2 a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                anchoredPosition = new Vector2(a.x + d.x * m_Pivot.x, a.y + d.y * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            if (axis == Axis.Horizontal)
                m_SizeDelta = new Vector2(size - (m_AnchorMax.x - m_AnchorMin.x) * ps.x, m_SizeDelta.y);
            else
                m_SizeDelta = new Vector2(m_SizeDelta.x, size - (m_AnchorMax.y - m_AnchorMin.y) * ps.y);
        }
    }
}
