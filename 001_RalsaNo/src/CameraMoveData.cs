/*
 * Camera target, read from config or built in code, that uses sentinel values for parts left out.
 * A missing position becomes a null destPos, missing angles and zoom become NaN, and a missing
 * transition time becomes -1.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    //Used for defining an absolute transform for the camera to set itself to for various game events.
    public class CameraMoveData {
        public WorldPosition destPos;
        public Vector3 angles;
        public bool rotateAroundCenter;
        public float zoom;
        public float transitionTime;
        public bool isDelta;

        public CameraMoveData(ConfigEntity config) {
            // The position is read as a Vector3 and cast to Vector2, keeping x and y; the NaN
            // default survives only when the key is absent.
            var posVector = (Vector2)config.GetValueOrDefault<Vector3>("position", new Vector2(float.NaN, float.NaN));
            destPos = posVector.IsNan() ? null : WorldPosition.FromVector2(posVector);
            angles = config.GetValueOrDefault<Vector3>("angles", new Vector3(float.NaN, float.NaN, float.NaN));
            rotateAroundCenter = config.GetValueOrDefault("rotate-around-center", true);
            zoom = config.GetValueOrDefault("zoom", float.NaN);
            transitionTime = config.GetValueOrDefault("transition-time", -1f);
            isDelta = config.GetValueOrDefault("is-delta", false);
        }

        /// <summary>
        /// rotateAroundCenter and isDelta keep the C# default of false here, whereas the config
        /// constructor defaults rotateAroundCenter to true.
        /// </summary>
        public CameraMoveData(WorldPosition destPos, Vector3 angles, float zoom, float transitionTime) {
            this.destPos = destPos;
            this.angles = angles;
            this.zoom = zoom;
            this.transitionTime = transitionTime;
        }

        public override string ToString() {
            var result = new MyStringBuilder();
            result.AddTextNextLine("Pos: " + destPos);
            result.AddTextNextLine("Angle: " + angles);
            result.AddTextNextLine("Zoom: " + zoom);
            result.AddTextNextLine("Transition Time: " + transitionTime);
            return $"{result}";
        }
    }
}
