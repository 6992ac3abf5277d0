/*
 * Post-processes the minimap camera's image through a fog material that uses mask textures.
 * Initialize loads the masks and binds them to the material. OnRenderImage then blits through the
 * material each frame, and re-binds the seen mask only when the reveal-map debug flag has changed
 * since the last bind.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MinimapCameraScript : MonoBehaviour
    {
        [SerializeField]
        public Material fogMat;
        [NonSerialized]
        public RenderTexture fogMaskTex;
        [NonSerialized]
        public RenderTexture seenMaskTex;

        private Camera myCamera;

        /// <summary>
        /// The reveal-map value last applied to the material.
        /// </summary>
        private bool wasRevealMap;
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // When there is no material or systems manager, or when fog is removed, the image is
            // copied through unchanged.
            if (this.fogMat == null || SystemsManager.Instance == null || CameraScript.Instance.RemoveFogOfWar)
            {
                Graphics.Blit(source, destination);
                return;
            }

            var reveal = DebugSettings.Instance.revealMap;
            if (reveal != this.wasRevealMap)
            {
                this.SetRevealMapStatus(reveal);
            }

            this.fogMat.SetTexture("_MainTex", source);
            Graphics.Blit(source, destination, this.fogMat);
        }

        public void Initialize()
        {
            this.myCamera = this.GetComponent<Camera>();
            // Turns on the depth texture for this camera so shaders can sample depth.
            this.myCamera.depthTextureMode = DepthTextureMode.Depth;

            this.fogMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarMask");
            this.seenMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarSeenMask");

            if(this.fogMat == null)
            {
                Utils.LogException("No minimap fog material set");
                return;
            }

            this.fogMat.SetTexture("_MaskTex", this.fogMaskTex);
            this.SetRevealMapStatus(DebugSettings.Instance.revealMap);
        }

        protected void SetRevealMapStatus(bool status)
        {
            this.wasRevealMap = status;
            // While the map is revealed, the seen mask is unbound and the material gets null for
            // it.
            this.fogMat.SetTexture("_SeenMaskTex", this.wasRevealMap == true ? null : this.seenMaskTex);
        }
    }
}
