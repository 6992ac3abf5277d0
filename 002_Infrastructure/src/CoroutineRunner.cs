using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour (systems, static helpers): Instance is
    /// a hidden behaviour on its own object, created on first use and kept across scene loads.
    /// </summary>
    public class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner instance;

        public static CoroutineRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var runnerObject = new GameObject("CoroutineRunner");
                    runnerObject.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(runnerObject);
                    instance = runnerObject.AddComponent<CoroutineRunner>();
                }
                return instance;
            }
        }
    }
}
