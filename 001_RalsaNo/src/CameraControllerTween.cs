/*
 * Scripted camera tween driven by hand. The constructor builds the TweenCoroutine enumerator
 * without starting it, and each Simulate advances it one step with MoveNext, outside Unity's
 * coroutine scheduler. The first step snaps to the start pose and locks the camera. Later steps
 * interpolate position, rotation and zoom by unscaled time, and the last step restores the lock
 * and snaps to the end pose. EndTween jumps straight to the end pose.
 */
using System.Collections;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class CameraControllerTween : CameraControlMode {
        private TweenData data;
        protected IEnumerator ongoingTween;

        public bool IsFinished { get; protected set; }

        public CameraControllerTween(CameraScript cameraScript, TweenData data) : base(cameraScript) {
            this.data = data;
            IsFinished = false;
            ongoingTween = TweenCoroutine(data);
        }

        public override void Simulate(float deltaTime, float unscaledTime) {
            if (IsFinished) return;
            // MoveNext returns false once the enumerator has run past its last line, so IsFinished
            // is set in the same call that applied the final pose.
            if (!ongoingTween.MoveNext()) {
                IsFinished = true;
            }
        }

        public void EndTween() {
            // The lock flag is set to isStrategicView here, not to the value TweenCoroutine saved.
            cameraScript.isCameraLocked = cameraScript.isStrategicView;
            cameraScript.PositionCamera(data.endGroundPos, true);
            cameraScript.SetRotation(data.endRotation, true);
            cameraScript.SetZoom(data.endZoom, true);
        }

        protected IEnumerator TweenCoroutine(TweenData tween) {
            // A zero or negative tweenTime snaps to the end pose on the first step, so the tween
            // finishes in a single Simulate.
            if (tween.tweenTime <= 0) {
                cameraScript.PositionCamera(tween.endGroundPos, true);
                cameraScript.SetRotation(tween.endRotation, true);
                cameraScript.SetZoom(tween.endZoom, true);
                yield break;
            }

            cameraScript.PositionCamera(tween.startGroundPos, true);
            cameraScript.SetRotation(tween.startRotation, true);
            cameraScript.SetZoom(tween.startZoom, true);
            var wasCameraLocked = cameraScript.isCameraLocked;
            cameraScript.isCameraLocked = true;
            var time = 0f;
            while (time < tween.tweenTime) {
                yield return null;
                time += TimeManager.UnscaledDeltaTime;
                // tweenVal can pass 1 on the last step. With tweenTime 1 and 0.3 s frames, time
                // runs 0.3, 0.6, 0.9, 1.2; Vector3.Lerp and Mathf.Lerp clamp 1.2 to the end value,
                // and then the loop exits.
                var tweenVal = time / tween.tweenTime;

                // Resetting the camera with each frame to avoid jerking because the update loop may not have
                // lined up precisely with the end of the tween.
                cameraScript.PositionCamera(Vector3.Lerp(tween.startGroundPos, tween.endGroundPos, tweenVal), true);
                cameraScript.SetRotation(Utils.LerpEuler(tween.startRotation, tween.endRotation, tweenVal), true, true);
                cameraScript.SetZoom(Mathf.Lerp(tween.startZoom, tween.endZoom, tweenVal), true, true);
            }

            cameraScript.isCameraLocked = wasCameraLocked;

            cameraScript.PositionCamera(tween.endGroundPos, true);
            cameraScript.SetRotation(tween.endRotation, true);
            cameraScript.SetZoom(tween.endZoom, true);
        }
    }
}
