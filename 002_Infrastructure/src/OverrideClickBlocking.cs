using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Put on a UI object to decide whether pointer hits on it or its children block clicks to the
    /// map (InputManager.IsPointerOverBlockingUi). Without this component every UI hit blocks.
    /// </summary>
    public class OverrideClickBlocking : MonoBehaviour
    {
        public bool shouldBlock = false;
    }
}
