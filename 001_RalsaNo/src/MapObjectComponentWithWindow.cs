using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Map object component that has its own window (storage, production, launcher...). The
    /// player character can interact with it, which opens the object's window.
    /// </summary>
    public class MapObjectComponentWithWindow : MapObjectComponent, IInteractableComponent
    {
        public string ActionText => TextUtils.GetText("contexthints.open-window", MapObject.Name);
        public string PerformingText => ActionText;

        /// <summary>
        /// Opening a window takes no time.
        /// </summary>
        public float PerformTime => 0f;

        public MapObjectComponentWithWindow(MapObjectComponentState state, MapObject obj) : base(state, obj)
        {
        }

        public void PerformAction(MapEntity mapEntity, PlayerCharacter player)
        {
            SystemsManager.Instance.SelectionManager.OpenObjectGui(MapObject);
        }

        /// <summary>
        /// True by default; components override it when their window only matters in some
        /// situations.
        /// </summary>
        public virtual bool HasInteractionAvailable()
        {
            return true;
        }
    }
}
