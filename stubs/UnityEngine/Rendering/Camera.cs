// Stand-in for UnityEngine.Camera: no picture, but a perspective projection from the camera's
// Transform to screen pixels (Screen.width x Screen.height), enough to turn world positions into UI positions.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_Depth;

        public float fieldOfView
        {
            get => m_FieldOfView;
            set => m_FieldOfView = value;
        }

        public float depth
        {
            get => m_Depth;
            set => m_Depth = value;
        }

        // Half the view's height at that distance in front of the camera.
        private float HalfHeight(float distance) => distance * (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);

        // x and y in pixels from the bottom left of the screen, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float w = Screen.width, h = Screen.height;
            float half = HalfHeight(local.z);
            if (half == 0f) return new Vector3(w * 0.5f, h * 0.5f, local.z);
            float aspect = h > 0f ? w / h : 1f;
            return new Vector3((local.x / (half * aspect) + 1f) * 0.5f * w, (local.y / half + 1f) * 0.5f * h, local.z);
        }
    }
}
