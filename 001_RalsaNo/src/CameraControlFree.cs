/*
 * Free camera control: each frame it pans the camera's ground position from the held direction
 * keys, scaled by zoom, and starts drag coroutines on mouse presses. A middle-button press starts
 * a drag-pan that keeps the grabbed ground point under the cursor. A right-button press starts the
 * base class's drag-rotate, with pitch held between 5 and 89.999 degrees. Both coroutines run on
 * the CameraScript, so they keep going across later Simulate calls until their button is released.
 */
using System.Collections;
using UnityEngine;

namespace RalsaNo {
    public class CameraControlFree : CameraControlMode {
        protected const int rotateMouseButton = 1;
        protected const int moveMouseButton = 2;
        protected const float panRate = 7f; //How quickly the camera moves when holding down WASD.
        protected const float keyboardPanMultiplier = 0.05f;
        protected const float minAngle = 5f;
        protected const float maxAngle = 89.999f;

        private InputManager inputManager;
        
        public CameraControlFree(CameraScript cameraScript, InputManager inputManager) : base(cameraScript) {
            this.inputManager = inputManager;
        }

        public override void Simulate(float deltaTime, float unscaledTime) {
            base.Simulate(deltaTime, unscaledTime);

            var cameraMoveFromKeys = GetCameraMoveFromKeys();
            // Pan distance scales with Zoom: an unscaledTime of 0.02 and a Zoom of 10 give 7 ×
            // 0.02 × 10 × 0.05 = 0.07 units along the normalized key direction.
            cameraScript.PositionCamera(
                cameraScript.GroundPosition + cameraMoveFromKeys * (panRate * unscaledTime * cameraScript.Zoom * keyboardPanMultiplier)
            );

            if (Input.GetMouseButtonDown(moveMouseButton)) {
                cameraScript.StartCoroutine(DragMoveCoroutine());
            }
            if (Input.GetMouseButtonDown(rotateMouseButton)) {
                cameraScript.StartCoroutine(DragRotateCoroutine(rotateMouseButton, minAngle, maxAngle));
            }
        }

        //Drag-panning: while the button is held, the camera follows the ground point under the cursor.
        private IEnumerator DragMoveCoroutine() {
            var dragStartPosition = Input.mousePosition;
            //If the player hasn't dragged the camera beyond a minimum distance, the camera doesn't move yet.
            while (Input.GetMouseButton(moveMouseButton)) {
                // Squared lengths are compared, so no square root is needed. If the button is
                // released before the cursor passes minDragDistance pixels, both loops end and the
                // camera never moves.
                if ((dragStartPosition - Input.mousePosition).sqrMagnitude > cameraScript.minDragDistance * cameraScript.minDragDistance) {
                    break;
                }
                yield return null;
            }
            while (Input.GetMouseButton(moveMouseButton)) {
                // Both ground points are read with the camera where it stood last frame. Moving it
                // by start minus end shifts it exactly as far as the cursor moved over the ground,
                // so the grabbed point stays under the cursor.
                var startGroundPoint = cameraScript.GetGroundPointFromScreen(Input.mousePosition);
                yield return null;
                var endGroundPoint = cameraScript.GetGroundPointFromScreen(Input.mousePosition);
                var delta = startGroundPoint - endGroundPoint;
                cameraScript.PositionCamera(cameraScript.GroundPosition + delta);
            }
        }

        protected Vector3 GetCameraMoveFromKeys() {
            // Left wins over Right, and Down over Up, when both are held, so each axis is always
            // -1, 0 or 1.
            int horizontalInput = inputManager.IsKeyHeld(KeyId.Left) ? -1 : (inputManager.IsKeyHeld(KeyId.Right) ? 1 : 0);
            int verticalInput = inputManager.IsKeyHeld(KeyId.Down) ? -1 : (inputManager.IsKeyHeld(KeyId.Up) ? 1 : 0);

            var cameraMove = cameraTransform.right * horizontalInput + cameraTransform.up * verticalInput;
            // Zeroing y keeps panning on the ground plane; for a camera pitched down, its up
            // vector points away from the viewer across the ground. Normalizing makes diagonal
            // moves as fast as straight ones, and with no keys held the vector stays zero.
            cameraMove.y = 0;
            return cameraMove.normalized;
        }
    }
}
