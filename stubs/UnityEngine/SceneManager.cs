// Stand-in of the Unity engine (not the engine): SceneManager; scenes are builders the host registers with StandIn.Engine.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{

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
    }
}
