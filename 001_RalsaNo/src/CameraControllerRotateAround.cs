/*
 * Scripted orbit of the camera around a ground point. RotateAroundData holds the centre, the
 * seconds per full turn, the total duration and the turn direction. ExecuteRotateAround advances
 * the orbit by one time step and sets IsFinished once the duration is used up. Simulate does
 * nothing, so neither the base zoom nor the F6 handling runs in this mode.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class RotateAroundData {
        public Vector2 center;
        public float rotateTime;
        public float duration;
        public float direction = 1f;
    }

    public class CameraControllerRotateAround : CameraControlMode {
        private RotateAroundData data;
        private float remainingRotateTime;

        public bool IsFinished { get; protected set; }

        public CameraControllerRotateAround(CameraScript cameraScript, RotateAroundData data) : base(cameraScript) {
            this.data = data;
            remainingRotateTime = data.duration;
            IsFinished = false;
        }

        public override void Simulate(float deltaTime, float unscaledTime) {
        }

        protected void ExecuteRotateAround(RotateAroundData rotateAroundData, float deltaTime) {
            if (IsFinished) return;
            // Degrees per step = 360 / rotateTime × deltaTime × direction, so rotateTime 10,
            // deltaTime 0.1 and direction 1 give 3.6 degrees. A direction of -1 turns the other
            // way, and rotateTime must be nonzero.
            var degreesChange = 360f / rotateAroundData.rotateTime * deltaTime * rotateAroundData.direction;
            var centerPosition = new Vector3(rotateAroundData.center.x, 0, rotateAroundData.center.y);
            var axis = cameraTransform.position - centerPosition;

            Quaternion q = Quaternion.Euler(0f, degreesChange, 0f);
            Vector3 newAxis = q * axis;
            cameraTransform.position = centerPosition + newAxis;

            // Turning forward by the same rotation keeps the camera aimed at the centre just as it
            // was before the step.
            cameraTransform.forward = q * cameraTransform.forward;

            remainingRotateTime -= deltaTime;
            // The step that crosses zero still rotates; any later call returns at once.
            if (remainingRotateTime <= 0f) {
                IsFinished = true;
            }

            cameraScript.SetPositionAndZoomFromTransform();
            cameraScript.PositionCamera(cameraScript.GroundPosition);
        }
    }
}
