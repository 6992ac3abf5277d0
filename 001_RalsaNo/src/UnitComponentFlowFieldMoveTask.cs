/*
 * A move task that steers a unit by reading a shared flow field at its current grid cell.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentFlowFieldMoveTask : UnitComponent, IMoveTask
    {
        protected FlowFieldMetadata flowFieldMetadata;
        public int flowFieldId = -1;

        public FlowFieldMetadata FlowFieldMetadata => flowFieldMetadata;

        /// <summary>
        /// A positive maxSpeed in state overrides the unit's speed; 0 or less falls back to it.
        /// </summary>
        public float MaxVelocity => State.maxSpeed > 0f ? State.maxSpeed : Unit.Speed;
        public Vector2 CurrentVelocity { get; set; }
        public EntityFilterType BlockedTilesFilter => FlowFieldMetadata.Filter;

        protected State.UnitComponentFlowFieldMoveTaskState State => (State.UnitComponentFlowFieldMoveTaskState)state;

        public UnitComponentFlowFieldMoveTask(State.UnitComponentFlowFieldMoveTaskState state, Unit unit) : base(state, unit)
        {
            CurrentVelocity = Vector2.zero;
            flowFieldMetadata = new FlowFieldMetadata(State.flowFieldMetadata);
        }

        public WorldPosition GetMoveDirection()
        {
            var flowFieldManager = Unit.MapInstance.FlowFieldsManager;
            // The first call creates or fetches the field and stores its id through the out
            // parameter; later calls reuse that id. The id is not in state, so after loading it
            // starts at -1 again.
            var field = flowFieldId >= 0 ? flowFieldManager.GetFlowField(flowFieldId) : flowFieldManager.GetOrCreateFlowField(FlowFieldMetadata, out flowFieldId);

            var gridPos = Unit.CenterPosition.ToGridPosition();
            return field.GetDirection(gridPos.x, gridPos.y);
        }
    }
}
