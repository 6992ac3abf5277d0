using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Marks a unit as being moved by the player directly. It has no behaviour of its own: the
    /// movement is done by PlayerCharacterAiSystem.
    /// </summary>
    public class UnitComponentPlayerMoveTask : UnitComponent
    {
        public UnitComponentPlayerMoveTask(UnitComponentPlayerMoveTaskState state, Unit unit) : base(state, unit)
        {
        }
    }
}
