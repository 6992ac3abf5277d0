/*
 * Base class for the camera modes. Simulate handles the F6 log and zoom input for every subclass
 * that calls it, and DragRotateCoroutine provides pitch-and-yaw rotation by mouse drag, which
 * subclasses start on the CameraScript. The constructor stores the CameraScript and its transform
 * for both. Zoom goes through CameraScript.AdjustTargetZoom, and the ZoomedThisFrame and
 * RotatedThisFrame flags on the CameraScript are written here.
 */
using Infrastructure;
using System.Collections;
using UnityEngine;

namespace RalsaNo {
    public class CameraControlMode {
        protected CameraScript cameraScript;
        protected Transform cameraTransform;

        public CameraControlMode(CameraScript cameraScript) {
            this.cameraScript = cameraScript;
            cameraTransform = cameraScript.transform;
        }

        public virtual void Simulate(float deltaTime, float unscaledTime) {
            // Pressing F6 logs the current ground position, Euler angles, zoom and a zero
            // transition time as a ScriptActionSetCamera text block, with the angles' parentheses
            // trimmed.
            if (Input.GetKeyDown(KeyCode.F6)) {
                MyStringBuilder message = new MyStringBuilder();
                var tab = "\t\t\t";
                message.AddTextNextLine($"{tab}{{");
                message.AddTextNextLine($"{tab}\tclass: \"ScriptActionSetCamera\"");
                message.AddTextNextLine($"{tab}\tposition: \"{WorldPosition.FromVector3(cameraScript.GroundPosition)}\"");
                message.AddTextNextLine($"{tab}\tangles: \"{cameraTransform.eulerAngles.ToString().Trim("()".ToCharArray())}\"");
                message.AddTextNextLine($"{tab}\tzoom: {cameraScript.Zoom}");
                message.AddTextNextLine($"{tab}\ttransition-time: 0");
                message.AddTextNextLine($"{tab}}}");

                Debug.Log(message);
            }

            var scroll = Input.mouseScrollDelta.y;
            var zoomAddForInput = 0.25f;
            // Keyboard zoom is read only when the wheel did not move this frame, and it counts as
            // a quarter of a wheel notch.
            if (scroll == 0)
            {
                if (InputManager.Instance.IsKeyHeld(KeyId.ZoomIn))
                {
                    scroll = 1 * zoomAddForInput;
                }
                else if (InputManager.Instance.IsKeyHeld(KeyId.ZoomOut))
                {
                    scroll = -1 * zoomAddForInput;
                }
            }


            // The flag is reset on every call and set again only when a zoom is applied.
            cameraScript.ZoomedThisFrame = false;
            // The factor is always at least 1 and grows with scroll size. For example, a zoomRate
            // of 2, a 0.02 s frame and a scroll of 1 give 1.04: scrolling up multiplies the target
            // zoom by 1/1.04 ≈ 0.96, and scrolling down by 1.04.
            var zoomMult = 1 + cameraScript.zoomRate * TimeManager.UnscaledDeltaTime * Mathf.Abs(scroll);
            if (!cameraScript.IsScrollZoomDisabled && scroll != 0) {
                if (scroll > 0) {
                    cameraScript.AdjustTargetZoom(1/zoomMult);
                } else {
                    cameraScript.AdjustTargetZoom(zoomMult);
                }
                cameraScript.ZoomedThisFrame = true;
            }
        }

        //The main mode of camera rotation. Clicking and dragging rotates the camera about its current location (in pitch and yaw).
        protected IEnumerator DragRotateCoroutine(int mouseButton, float minAngle, float maxAngle) {
            // Skips the frame on which the button went down before any mouse axes are read.
            yield return null;
            var movement = Vector2.zero;
            // Mouse motion is summed until its squared length reaches minRotateDistance. Releasing
            // earlier skips rotation and goes straight to the cursor restore at the end.
            while (Input.GetMouseButton(mouseButton) && movement.sqrMagnitude < cameraScript.minRotateDistance) {
                movement += new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
                yield return null;
            }

            // The cursor is hidden and locked only if the button is still held once the threshold
            // is passed.
            if (Input.GetMouseButton(mouseButton)) {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }

            while (Input.GetMouseButton(mouseButton)) {
                movement += new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
                // Moving the mouse up lowers pitch and moving it right raises yaw. The first frame
                // also applies the motion summed during the threshold phase; movement is reset
                // after each frame, so later frames apply only their own motion.
                var desiredDirection = new Vector3(cameraTransform.eulerAngles.x - movement.y, cameraTransform.eulerAngles.y + movement.x, cameraTransform.eulerAngles.z);

                // Only pitch is clamped, and yaw wraps freely. eulerAngles.x comes back in the
                // 0–360 range, so with limits of 5 and 89.999 a pitch of 95 clamps to 89.999.
                desiredDirection.x = Mathf.Clamp(desiredDirection.x, minAngle, maxAngle);

                cameraScript.RotatedThisFrame = desiredDirection != cameraTransform.eulerAngles;
                cameraScript.SetRotation(desiredDirection);
                movement = Vector2.zero;
                yield return null;
            }

            // After release the cursor is shown again, and its lock state is left to
            // SettingsWindowScript.SetMouseConfinement.
            Cursor.visible = true;
            SettingsWindowScript.SetMouseConfinement();

            cameraScript.RotatedThisFrame = false;
        }
    }
}
