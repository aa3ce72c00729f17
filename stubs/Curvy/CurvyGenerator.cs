// Stands in for FluffyUnderware Curvy's generator (CurvyGenerator, CGModule and its slots, the data passed between
// modules): the graph that builds the road mesh from a spline. No mesh is made here. A generator holds its modules,
// their links and settings; Refresh() runs each module after the modules feeding it, and the modules pass on the
// few measures a mesh would have (path length, cross-section length, the texture's V range), so that the game's
// section updates keep their texture offsets. A generator is initialized once it has started (its first frame).
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public class CurvyGenerator : MonoBehaviour
    {
        readonly List<CGModule> modules = new List<CGModule>();
        bool initialized;

        /// <summary>Whether Curvy rebuilds on every change; held only (the game sets it off and calls Refresh()).</summary>
        public bool AutoRefresh { get; set; } = true;

        public bool IsInitialized => initialized;

        public static CurvyGenerator Create()
        {
            return new GameObject("Curvy Generator").AddComponent<CurvyGenerator>();
        }

        public T AddModule<T>() where T : CGModule
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(transform, false);
            T module = go.AddComponent<T>();
            module.Generator = this;
            modules.Add(module);
            return module;
        }

        /// <summary>
        /// includeOnRequestProcessing is ignored in this stub, so every module of type T is
        /// returned. In Curvy, false leaves out modules that process on request.
        /// </summary>
        public List<T> FindModules<T>(bool includeOnRequestProcessing = false) where T : CGModule
        {
            var found = new List<T>();
            foreach (CGModule module in modules)
                if (module is T typed)
                    found.Add(typed);
            return found;
        }

        /// <summary>Runs every module, each after the modules linked into its inputs.</summary>
        public void Refresh()
        {
            // Every module runs on each call in this stub, changed or not. Curvy refreshes only
            // the modules that need it unless forced.
            var done = new HashSet<CGModule>();
            foreach (CGModule module in modules)
                Process(module, done);
        }

        void Start()
        {
            initialized = true;
        }

        static void Process(CGModule module, HashSet<CGModule> done)
        {
            if (!done.Add(module))
                return;
            foreach (CGModuleInputSlot input in module.InputByName.Values)
                if (input.Source != null)
                    Process(input.Source.Module, done);
            module.Refresh();
        }
    }

    /// <summary>A generator module: named input and output slots and a Refresh() that turns inputs into outputs.</summary>
    public abstract class CGModule : MonoBehaviour
    {
        public CurvyGenerator Generator { get; internal set; }

        public Dictionary<string, CGModuleInputSlot> InputByName { get; } = new Dictionary<string, CGModuleInputSlot>();

        public Dictionary<string, CGModuleOutputSlot> OutputByName { get; } = new Dictionary<string, CGModuleOutputSlot>();

        protected CGModule(string[] inputs, string[] outputs)
        {
            foreach (string name in inputs)
                InputByName[name] = new CGModuleInputSlot(this, name);
            foreach (string name in outputs)
                OutputByName[name] = new CGModuleOutputSlot(this, name);
        }

        public abstract void Refresh();
    }

    public class CGModuleInputSlot
    {
        public CGModule Module { get; }
        public string Name { get; }

        /// <summary>The output linked into this input, or null.</summary>
        public CGModuleOutputSlot Source { get; internal set; }

        internal CGModuleInputSlot(CGModule module, string name)
        {
            Module = module;
            Name = name;
        }

        public T GetData<T>() where T : CGData
        {
            return Source != null ? Source.GetData<T>() : null;
        }
    }

    public class CGModuleOutputSlot
    {
        public CGModule Module { get; }
        public string Name { get; }

        /// <summary>What the module produced at its last Refresh().</summary>
        public CGData Data { get; internal set; }

        internal CGModuleOutputSlot(CGModule module, string name)
        {
            Module = module;
            Name = name;
        }

        public void LinkTo(CGModuleInputSlot input)
        {
            input.Source = this;
        }

        public T GetData<T>() where T : CGData
        {
            return Data as T;
        }
    }

    public abstract class CGData
    {
    }

    /// <summary>A cross-section shape; Length is the length of its outline.</summary>
    public class CGShape : CGData
    {
        public float Length;
    }

    /// <summary>A path (a stretch of spline); Length in world units.</summary>
    public class CGPath : CGShape
    {
    }

    /// <summary>A shape swept along a path.</summary>
    public class CGVolume : CGPath
    {
        public float CrossLength;
    }

    /// <summary>The mesh's texture coordinates: U across the road, V along it (first edge, then last edge).</summary>
    public class CGVMesh : CGData
    {
        public Vector2[] UV = new Vector2[0];

        public int Count => UV.Length;
    }

    /// <summary>Texture settings of one material of a BuildVolumeMesh.</summary>
    public class CGMaterialSettingsEx
    {
        public CGKeepAspectMode KeepAspect = CGKeepAspectMode.Off;
        public Vector2 UVOffset = Vector2.zero;
    }

    public enum CGKeepAspectMode
    {
        Off,
        ScaleU,
        ScaleV
    }

    public enum CGColliderEnum
    {
        None,
        Mesh
    }
}
