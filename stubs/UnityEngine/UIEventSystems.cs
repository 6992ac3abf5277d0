// Stand-in of the Unity engine (not the engine): UnityEngine.EventSystems — the event system object, pointer event
// data and the handler interfaces. There are no raycaster modules and no input module: nothing is laid out on a
// screen, so no UI element is ever hit and no pointer event is sent by the stand-in itself.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component (Graphic, Selectable, layout components, the event system).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// The scene's event system. The enabled one is <see cref="current"/>; it keeps the selected UI object.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The event system enabled first of those still enabled, or null when there is none.</summary>
        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable()
        {
            enabledSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        /// <summary>
        /// Fills raycastResults with the UI objects under eventData.position, nearest first. Without raycaster
        /// modules (no canvas is laid out on a screen) the list is always left empty.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        protected EventSystem eventSystem { get; }
    }

    /// <summary>Data of one pointer (mouse) event: the button and the screen position.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        /// <summary>Screen position of the pointer, in pixels from the bottom left corner.</summary>
        public Vector2 position { get; set; }

        /// <summary>
        /// Camera of the raycaster that found the pressed object; null as for a screen-space overlay canvas,
        /// since no raycaster exists here.
        /// </summary>
        public Camera pressEventCamera
        {
            get { return null; }
        }
    }

    /// <summary>One UI hit of <see cref="EventSystem.RaycastAll"/>.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
