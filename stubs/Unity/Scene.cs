// Stand-in for Unity's scene management (not the real engine): one active scene with a name; LoadScene renames it and raises sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        const string First = "Main";
        static Scene active = new Scene(First);
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;
        // stand-in: only the name changes (no objects are loaded or destroyed), then sceneLoaded is raised
        public static void LoadScene(string sceneName)
        {
            active = new Scene(sceneName);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
        // Subscribers are kept: plug-ins hook sceneLoaded once per process.
        internal static void ResetState() => active = new Scene(First);
    }
}
