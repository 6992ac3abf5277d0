// Stand-in of the Unity engine (not the engine): SceneManager; scenes are builders the host registers with StandIn.Engine.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene (only its name is known).</summary>
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>
    /// Loads scenes: LoadScene takes effect at the end of the frame, when every object not kept by DontDestroyOnLoad
    /// is destroyed and the scene's builder (StandIn.Engine.RegisterScene) makes its root objects.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.RequestSceneLoad(sceneName);
        }

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneName);
    }
}
