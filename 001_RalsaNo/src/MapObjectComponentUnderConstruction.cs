/*
 * Tracks build progress for a map object under construction, in the same units as the construction
 * type's BuildTime.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
    public class MapObjectComponentUnderConstruction : MapObjectComponent
    {
        private State.MapObjectComponentUnderConstructionState State => (State.MapObjectComponentUnderConstructionState)state;

        private float constructionTime;
        /// <summary>
        /// Not clamped: progress 15 on a BuildTime of 10 gives 1.5. A BuildTime of 0 yields 0 here,
        /// while Complete is already true once progress is at least 0.
        /// </summary>
        public float ProgressPercent => constructionTime != 0f ? State.progress / constructionTime : 0f;
        public bool Complete => State.progress >= constructionTime;

        public MapObject ConstructionObject => MapObject;
        public ConstructionType ConstructionType { get; private set; }
        public event Action onProgressChanged;

        public MapObjectComponentUnderConstruction(State.MapObjectComponentUnderConstructionState state, MapObject obj) : base(state, obj)
        {
            ConstructionType = TypesManager.Instance.GetById<ConstructionType>(State.constructionTypeId);
            constructionTime = ConstructionType.BuildTime;
        }

        public void AdvanceConstruction(float deltaTime)
        {
            // The first advance resets any saved progress to 0 before adding deltaTime.
            if (!State.started)
            {
                State.started = true;
                State.progress = 0f;
            }

            State.progress += deltaTime;

            onProgressChanged?.Invoke();
        }
    }
}
