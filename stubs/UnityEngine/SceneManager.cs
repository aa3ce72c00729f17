// Stands in for UnityEngine.SceneManagement: scenes are built by builders the host registers by name.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal string m_Name;

        public string name => m_Name;
    }

    public static class SceneManager
    {
        /// <summary>Registers (or replaces) the builder that makes the named scene's objects. Not a Unity member.</summary>
        public static void RegisterScene(string name, Action build) => Engine.s_Scenes[name] = build;

        /// <summary>Loads the named scene: at the end of the current frame, or now when no frame is running.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        public static Scene GetActiveScene() => new Scene { m_Name = Engine.s_ActiveScene };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
