using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// AI component of the player character: the character is steered with the movement keys
    /// (PlayerCharacterAiSystem reads GetMoveDirection each tick). Direct movement cancels any
    /// move or attack command given with the mouse.
    /// </summary>
    public class UnitComponentPlayerCharacterController : UnitComponentAiBase
    {
        protected new State.UnitComponentPlayerCharacterControllerState State => (State.UnitComponentPlayerCharacterControllerState)state;

        public UnitComponentPlayerCharacterController(State.UnitComponentPlayerCharacterControllerState state, Unit unit) : base(state, unit)
        {
        }

        public void CancelCommands()
        {
            State.commandAttackTarget = null;
            State.commandMoveDest = null;
        }

        /// <summary>
        /// Unit-length direction on the map from the held movement keys, relative to the camera
        /// (up is away from the camera); zero when no key is held. Of two opposing keys, left and
        /// down win, as for the free camera.
        /// </summary>
        public WorldPosition GetMoveDirection()
        {
            InputManager input = InputManager.Instance;
            int horizontal = input.IsKeyHeld(KeyId.Left) ? -1 : (input.IsKeyHeld(KeyId.Right) ? 1 : 0);
            int vertical = input.IsKeyHeld(KeyId.Down) ? -1 : (input.IsKeyHeld(KeyId.Up) ? 1 : 0);
            if (horizontal == 0 && vertical == 0)
            {
                return WorldPosition.Zero;
            }

            Transform cameraTransform = CameraScript.Instance.transform;
            // The camera looks down at the map, so its up vector leans forward; each axis is
            // flattened to the ground and given unit length, so a diagonal is at 45 degrees.
            Vector3 right = cameraTransform.right;
            Vector3 up = cameraTransform.up;
            right.y = 0;
            up.y = 0;
            Vector3 move = right.normalized * horizontal + up.normalized * vertical;
            return WorldPosition.FromVector3(move.normalized);
        }
    }
}
