// Stands in for FluffyUnderware.Curvy.Shapes: CurvyShape (a 2D cross-section a generator sweeps along a path)
// and CSRectangle, the road's flat rectangle.
using UnityEngine;

namespace FluffyUnderware.Curvy.Shapes
{
    public abstract class CurvyShape : MonoBehaviour
    {
        /// <summary>Length of the shape's outline.</summary>
        public abstract float Perimeter { get; }
    }

    public class CSRectangle : CurvyShape
    {
        public float Width { get; set; } = 1f;

        public float Height { get; set; } = 1f;

        public override float Perimeter => 2f * (Width + Height);
    }
}
