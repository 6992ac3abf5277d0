/*
 * Third-person camera mode: each Simulate runs the base zoom handling and recentres the camera on
 * the player character. Rotation needs no held button: StartMode hides and locks the cursor and
 * starts an endless rotate coroutine on the CameraScript, while EndMode stops it and restores the
 * cursor. activeCoroutine is the only record of whether the mode is on, and IsActive, ToggleMode
 * and both guards all read it.
 */
using System.Collections;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class CameraControlThird : CameraControlMode {
        protected const int rotateMouseButton = 2;
        protected float minAngle;
        protected float maxAngle;
        
        public bool IsActive => activeCoroutine != null;
        protected Coroutine activeCoroutine;

        public CameraControlThird(CameraScript cameraScript) : base(cameraScript) {
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        public override void Simulate(float deltaTime, float unscaledTime) {
            base.Simulate(deltaTime, unscaledTime);
            cameraScript.PositionCamera(PlayerCharacterScript.Instance.transform.position, true);

            var forwardVector = cameraScript.transform.forward + cameraScript.transform.up;
            forwardVector.y = 0;

            var direction = WorldPosition.FromVector3(forwardVector);
        }

        public void ToggleMode() {
            if (IsActive) {
                EndMode();
            } else {
                StartMode();
            }
        }

        public void StartMode() {
            // Returning early keeps a second start from running two rotate coroutines at once.
            if (activeCoroutine != null) return;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            activeCoroutine = cameraScript.StartCoroutine(DragRotate3rdCoroutine(minAngle, maxAngle));
        }

        public void EndMode() {
            if (activeCoroutine == null) return;
            // Clearing the handle after stopping makes IsActive false again and lets StartMode run
            // later.
            cameraScript.StopCoroutine(activeCoroutine);
            activeCoroutine = null;
            Cursor.visible = true;
            SettingsWindowScript.SetMouseConfinement();
        }

        protected IEnumerator DragRotate3rdCoroutine(float minAngle, float maxAngle) {
            yield return null;

            // The loop never ends by itself; only EndMode's StopCoroutine stops it. Each frame
            // applies just that frame's mouse motion, with pitch clamped to the configured range.
            while (true) {
                var movement = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
                var desiredDirection = new Vector3(cameraTransform.eulerAngles.x - movement.y, cameraTransform.eulerAngles.y + movement.x, cameraTransform.eulerAngles.z);

                desiredDirection.x = Mathf.Clamp(desiredDirection.x, minAngle, maxAngle);

                cameraScript.RotatedThisFrame = desiredDirection != cameraTransform.eulerAngles;
                cameraScript.SetRotation(desiredDirection);
                yield return null;
            }
        }
    }
}
