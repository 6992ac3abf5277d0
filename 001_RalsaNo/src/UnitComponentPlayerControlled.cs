/*
 * Holds the player's current move or attack command for a unit, plus a flag that tells consumers
 * the commands changed until they clear it.
 */
using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentPlayerControlled : UnitComponentAiBase
    {
        public bool CommandChanged => commandsChanged;

        public WorldPosition MoveCommandDest => State.commandMoveDest;
        public bool MoveAttack => State.moveAttack;

        protected State.UnitComponentPlayerControlledState State => (State.UnitComponentPlayerControlledState)state;
        /// <summary>
        /// Starts true so a new or loaded component is treated as changed once.
        /// </summary>
        protected bool commandsChanged = true;

        public UnitComponentPlayerControlled(State.UnitComponentPlayerControlledState state, Unit unit) : base(state, unit) 
        { }

        public void CancelCommands()
        {
            State.commandAttackTarget = null;
            State.commandMoveDest = null;
            commandsChanged = true;
        }

        /// <summary>
        /// Cancelling first keeps at most one of a move or attack command set; moveAttack itself is
        /// not reset by CancelCommands.
        /// </summary>
        public void CommandMove(WorldPosition dest, bool moveAttack)
        {
            CancelCommands();
            State.commandMoveDest = dest;
            State.moveAttack = moveAttack;
        }
        
        public void CommandAttack(MapEntityComponentAttacker attacker, MapEntityComponentAttackable attackable)
        {
            CancelCommands();
            State.commandAttackTarget = attackable.GetEntityRef();
        }

        public void ClearCommandsChangedFlag()
        {
            commandsChanged = false;
        }

        public void SetCommandsChangedFlag()
        {
            commandsChanged = true;
        }
    }
}
