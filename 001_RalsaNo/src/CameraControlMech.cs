/*
 * Mech camera mode: every Simulate runs the base zoom handling, then recentres the camera on the
 * player character's position. A middle-button drag rotates the camera, with pitch limits read
 * from the display.camera.min-angle and display.camera.max-angle config values.
 */
using UnityEngine;

namespace RalsaNo {
    public class CameraControlMech : CameraControlMode {
        protected const int rotateMouseButton = 2;
        protected float minAngle;
        protected float maxAngle;
        
        public CameraControlMech(CameraScript cameraScript) : base(cameraScript) {
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        public override void Simulate(float deltaTime, float unscaledTime) {
            base.Simulate(deltaTime, unscaledTime);
            cameraScript.PositionCamera(PlayerCharacterScript.Instance.transform.position, true);

            if (Input.GetMouseButtonDown(rotateMouseButton)) {
                cameraScript.StartCoroutine(DragRotateCoroutine(rotateMouseButton, minAngle, maxAngle));
            }
        }
    }
}
