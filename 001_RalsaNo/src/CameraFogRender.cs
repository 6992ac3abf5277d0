/*
 * Fog-of-war post-processing for one camera. The constructor copies the fog material and binds the
 * vision mask. If saved bytes were handed over through the static loadedSeenTexBytes, it also
 * decodes them into the seen mask render texture. DoBlit is the per-frame image step: it either
 * copies the source unchanged or passes the far-plane corner vectors and camera position to the
 * material and blits through it. GetSeenTexture encodes the seen mask as JPG, ClearSeen wipes it,
 * and SetRevealMapStatus unbinds it while DebugSettings.revealMap is on.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class CameraFogRender {
        public static byte[] loadedSeenTexBytes;
        public RenderTexture VisionRenderTexture => fogMaskTex;

        private Camera myCamera;
        private CameraScript cameraScript;
        private bool wasRevealMap;

        private Material fogMat;
        private RenderTexture fogMaskTex;
        private RenderTexture seenMaskTex;
        private Texture2D loadedTexture;

        public CameraFogRender(Camera myCamera, CameraScript cameraScript) {
            this.myCamera = myCamera;
            this.cameraScript = cameraScript;

            fogMat = ResourceLoader<Material>.GetResource("Materials", "FogOfWarMat");
            fogMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarMask");
            seenMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarSeenMask");
            // Asks the camera to render a depth texture alongside the colour image.
            myCamera.depthTextureMode = DepthTextureMode.Depth;

            // Copying the loaded material keeps every texture and vector set here on this
            // instance's own copy.
            fogMat = fogMat == null ? null : new Material(fogMat);
            if (fogMat == null) {
                Utils.LogException("No fog material set");
                return;
            }
            fogMat.SetTexture("_MaskTex", fogMaskTex);
            SetRevealMapStatus(DebugSettings.Instance.revealMap);
            if (loadedSeenTexBytes == null) {
                return;
            }
            // The static bytes are consumed once and then cleared, so only the next instance
            // constructed loads them.
            loadedTexture = new Texture2D(seenMaskTex.width, seenMaskTex.height);
            loadedTexture.LoadImage(loadedSeenTexBytes);
            loadedSeenTexBytes = null;
            RenderTexture.active = seenMaskTex;
            Graphics.Blit(loadedTexture, seenMaskTex);
            RenderTexture.active = null;
        }

        public void DoBlit(RenderTexture source, RenderTexture destination) {
            // With no material, no SystemsManager instance, or RemoveFogOfWar set, the frame
            // passes through unchanged.
            if (fogMat == null || SystemsManager.Instance == null || cameraScript.RemoveFogOfWar) {
                Graphics.Blit(source, destination);
                return;
            }

            fogMat.SetTexture("_MainTex", source);

            //Lifted ultra lightly from https://stackoverflow.com/a/48596687.
            float camDist = myCamera.farClipPlane;
            float camHalfFOV = myCamera.fieldOfView * 0.5f;
            float camAspect = myCamera.aspect;

            // These are the view's half-extents at distance 1. With a FOV of 60 and a 16:9 aspect,
            // tan 30° ≈ 0.577 gives 0.577 up and 0.577 × 1.778 ≈ 1.026 right.
            Vector3 toRight = myCamera.transform.right * Mathf.Tan(camHalfFOV * Mathf.Deg2Rad) * camAspect;
            Vector3 toTop = myCamera.transform.up * Mathf.Tan(camHalfFOV * Mathf.Deg2Rad);

            var topLeft = myCamera.transform.forward - toRight + toTop;
            // All four corner directions have the same length, so topLeft's length times
            // farClipPlane serves as the scale for each one. In the example above that is √(1 +
            // 1.053 + 0.333) ≈ 1.545, or about 1545 units with a far plane of 1000.
            float camScale = topLeft.magnitude * camDist;

            topLeft.Normalize();
            topLeft *= camScale;

            var topRight = myCamera.transform.forward + toRight + toTop;
            topRight.Normalize();
            topRight *= camScale;

            var botRight = myCamera.transform.forward + toRight - toTop;
            botRight.Normalize();
            botRight *= camScale;

            var botLeft = myCamera.transform.forward - toRight - toTop;
            botLeft.Normalize();
            botLeft *= camScale;

            fogMat.SetVector("_TopLeft", topLeft);
            fogMat.SetVector("_TopRight", topRight);
            fogMat.SetVector("_BotLeft", botLeft);
            fogMat.SetVector("_BotRight", botRight);
            fogMat.SetVector("_CameraWorldPos", myCamera.transform.position);

            var revealMap = DebugSettings.Instance.revealMap;
            // The seen mask binding changes only when the debug reveal flag differs from the last
            // call.
            if (revealMap != wasRevealMap) {
                SetRevealMapStatus(revealMap);
            }
            Graphics.Blit(source, destination, fogMat);
        }

        public byte[] GetSeenTexture() {
            // Each call replaces loadedTexture with a fresh texture sized to the seen mask. The
            // constructor's LoadImage reads JPG, so these bytes can be handed back through
            // loadedSeenTexBytes.
            loadedTexture = new Texture2D(seenMaskTex.width, seenMaskTex.height);
            FogOfWarUtils.UpdateTextureFromRenderTexture(loadedTexture, seenMaskTex);
            return ImageConversion.EncodeToJPG(loadedTexture);
        }

        public void SetMapSize(GridPosition size) {
            fogMat.SetVector("_WorldSize", size.ToWorldPosition().ToVector2());
        }

        public void ClearSeen() {
            // The active render texture is saved and restored so the clear leaves later rendering
            // where it was; both colour and depth of the seen mask are cleared to black.
            var active = RenderTexture.active;
            RenderTexture.active = seenMaskTex;
            GL.Clear(true, true, Color.black);
            RenderTexture.active = active;
        }

        public void DisplayMapChanged(MapInstance map) {
            SetMapSize(map.Size);
        }

        protected void SetRevealMapStatus(bool status) {
            wasRevealMap = status;
            // Passing null unbinds the seen mask while the map is revealed.
            fogMat.SetTexture("_SeenMaskTex", wasRevealMap ? null : seenMaskTex);
        }
    }
}
