/*
 * Samples a fog-of-war vision texture and copies vision data between a GPU render texture and a
 * CPU-side Texture2D. A world position becomes UV coordinates by dividing it by the world size,
 * and the bilinearly filtered red channel at that UV is its visibility.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public static class FogOfWarUtils
    {
        /// <summary>
        /// IsVisible compares with strict greater-than, so a sampled value of exactly 0.51 still
        /// counts as hidden.
        /// </summary>
        public static readonly float MinVisibilityForUnits = 0.51f;

        public static float GetVisibilityFromVisionTexture(Texture2D visionTexture,float u,float v)
        {
            return visionTexture.GetPixelBilinear(u,v).r;
        }
        
        public static bool IsVisible(Texture2D visionTexture, WorldPosition pos, WorldPosition worldSize)
        {
            // For example, position (25,50) in a 100 by 100 world samples UV (0.25, 0.5).
            return GetVisibilityFromVisionTexture(visionTexture, pos.x/worldSize.x, pos.y/worldSize.y) > MinVisibilityForUnits;
        }

        public static void GetWorldUv(WorldPosition pos, WorldPosition worldSize, out float u, out float v)
        {
            u = pos.x / worldSize.x;
            v = pos.y / worldSize.y;
        }

        public static void UpdateTextureFromRenderTexture(Texture2D tex, RenderTexture renderTex)
        {
            // ReadPixels copies from whichever render texture is active, so it must be set first;
            // Apply then uploads the copied pixels to the GPU.
            RenderTexture.active = renderTex;
            tex.ReadPixels (new Rect (0, 0, renderTex.width, renderTex.height), 0, 0);
            tex.Apply ();
            RenderTexture.active = null;

        }

        public static void UpdateRenderTextureFromTexture(RenderTexture renderTex, Texture2D tex)
        {
            RenderTexture.active = renderTex;
            Graphics.Blit(tex, renderTex);
            RenderTexture.active = null;
        }
    }
}
