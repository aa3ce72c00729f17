// Stands in for FluffyUnderware.Curvy.Generator.Modules, the generator modules the road uses: InputSplinePath
// (a stretch of spline), InputSplineShape (the cross-section), BuildShapeExtrusion (sweeps one along the other),
// BuildVolumeMesh (texturing) and CreateMesh (the mesh object). They hold their settings and pass on measures
// instead of geometry; CreateMesh makes no mesh.
using System.Collections.Generic;
using FluffyUnderware.Curvy.Shapes;
using UnityEngine;
using UnityEngine.Rendering;

namespace FluffyUnderware.Curvy.Generator.Modules
{
    /// <summary>Output "Path": the spline from StartCP to EndCP (the whole spline where they are unset).</summary>
    public class InputSplinePath : CGModule
    {
        public InputSplinePath() : base(new string[0], new[] { "Path" })
        {
        }

        public CurvySpline Spline { get; set; }

        public bool UseCache { get; set; }

        public CurvySplineSegment StartCP { get; set; }

        public CurvySplineSegment EndCP { get; set; }

        public override void Refresh()
        {
            CGPath path = null;
            if (Spline != null)
            {
                float from = StartCP != null ? StartCP.Distance : 0f;
                float to = EndCP != null ? EndCP.Distance : Spline.Length;
                path = new CGPath { Length = Mathf.Max(0f, to - from) };
            }
            OutputByName["Path"].Data = path;
        }
    }

    /// <summary>Output "Shape": the cross-section made by SetManagedShape.</summary>
    public class InputSplineShape : CGModule
    {
        public InputSplineShape() : base(new string[0], new[] { "Shape" })
        {
        }

        public CurvyShape Shape { get; private set; }

        /// <summary>Creates the module's own shape of type T (on a child object) and uses it.</summary>
        public T SetManagedShape<T>() where T : CurvyShape
        {
            var go = new GameObject("Shape");
            go.transform.SetParent(transform, false);
            T shape = go.AddComponent<T>();
            Shape = shape;
            return shape;
        }

        public override void Refresh()
        {
            OutputByName["Shape"].Data = Shape != null ? new CGShape { Length = Shape.Perimeter } : null;
        }
    }

    /// <summary>Inputs "Path" and "Cross", output "Volume".</summary>
    public class BuildShapeExtrusion : CGModule
    {
        public BuildShapeExtrusion() : base(new[] { "Path", "Cross" }, new[] { "Volume" })
        {
        }

        public bool Optimize { get; set; } = true;

        public override void Refresh()
        {
            var path = InputByName["Path"].GetData<CGPath>();
            var cross = InputByName["Cross"].GetData<CGShape>();
            OutputByName["Volume"].Data = path != null && cross != null
                ? new CGVolume { Length = path.Length, CrossLength = cross.Length }
                : null;
        }
    }

    /// <summary>Input "Volume", output "VMesh": the texture's V runs along the road from the material's UVOffset.y,
    /// one unit per road length, or per cross-section length with KeepAspect ScaleV (square texels).</summary>
    public class BuildVolumeMesh : CGModule
    {
        readonly List<Material> materials = new List<Material> { null };

        public BuildVolumeMesh() : base(new[] { "Volume" }, new[] { "VMesh" })
        {
        }

        public bool Split { get; set; }

        public List<CGMaterialSettingsEx> MaterialSetttings { get; } = new List<CGMaterialSettingsEx> { new CGMaterialSettingsEx() };

        public CGModuleOutputSlot OutVMesh => OutputByName["VMesh"];

        public void SetMaterial(int index, Material material)
        {
            while (materials.Count <= index)
            {
                materials.Add(null);
                MaterialSetttings.Add(new CGMaterialSettingsEx());
            }
            materials[index] = material;
        }

        public override void Refresh()
        {
            var volume = InputByName["Volume"].GetData<CGVolume>();
            CGVMesh mesh = null;
            if (volume != null)
            {
                CGMaterialSettingsEx settings = MaterialSetttings[0];
                float startV = settings.UVOffset.y;
                float spanV = settings.KeepAspect == CGKeepAspectMode.ScaleV && volume.CrossLength > 0f
                    ? volume.Length / volume.CrossLength
                    : 1f;
                float u = settings.UVOffset.x;
                mesh = new CGVMesh
                {
                    UV = new[]
                    {
                        new Vector2(u, startV), new Vector2(u + 1f, startV),
                        new Vector2(u, startV + spanV), new Vector2(u + 1f, startV + spanV)
                    }
                };
            }
            OutVMesh.Data = mesh;
        }
    }

    /// <summary>Input "VMesh": would make the mesh object; holds its render and collider settings only.</summary>
    public class CreateMesh : CGModule
    {
        public CreateMesh() : base(new[] { "VMesh" }, new string[0])
        {
        }

        public CGColliderEnum Collider { get; set; } = CGColliderEnum.Mesh;

        public ShadowCastingMode CastShadows { get; set; }

        public bool ReceiveShadows { get; set; } = true;

        public override void Refresh()
        {
        }
    }
}
