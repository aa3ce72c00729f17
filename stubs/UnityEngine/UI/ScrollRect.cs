// Stand-in for UnityEngine.UI.ScrollRect: holds its scroll position; setting the position raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
                // This event fires at once here, while Unity raises onValueChanged later, in
                // LateUpdate.
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
