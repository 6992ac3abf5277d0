/*
 * Draws flat circular range overlays as fan meshes under one parent object attached to the map.
 * DisplayRange builds a mesh and material for a metadata entry and keeps the created object keyed
 * by that entry; HideRange destroys it. RangeDisplayMetadata does not override equality, so the
 * same instance must be passed in to replace or hide a display.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;

    public class RangeDisplayManager
    {
        protected Transform rangeDisplayParentTransform;

        protected Dictionary<RangeDisplayMetadata, GameObject> displayedRanges = new Dictionary<RangeDisplayMetadata, GameObject>();

        public RangeDisplayManager(Transform mapTransform)
        {
            this.rangeDisplayParentTransform = new GameObject("RangeDisplayParent").transform;
            this.rangeDisplayParentTransform.SetParent(mapTransform);
        }

        public void DisplayRange(RangeDisplayMetadata metadata)
        {
            // Remove range first if it is already displayed.
            if (this.displayedRanges.ContainsKey(metadata))
            {
                Object.Destroy(this.displayedRanges[metadata]);
            }

            GameObject rangeObj = this.CreateRangeDisplayObject(metadata);
            // The indexer replaces the old entry, whose object was destroyed just above.
            this.displayedRanges[metadata] = rangeObj;
        }

        public void HideRange(RangeDisplayMetadata metadata)
        {
            if (this.displayedRanges.ContainsKey(metadata))
            {
                Object.Destroy(this.displayedRanges[metadata]);
                this.displayedRanges.Remove(metadata);
            }
        }

        protected GameObject CreateRangeDisplayObject(RangeDisplayMetadata metadata)
        {
            Mesh rangeMesh = this.GetRangeDisplayMesh(metadata);
            Material rangeMat = this.GetRangeDisplayMaterial(metadata);
            // The object is named after the center cast to a string and is placed at the center at
            // the metadata height.
            GameObject rangeObj = GameUtils.CreateObjectFromMesh(rangeMesh, "RangeDisplay " + (string)metadata.center, rangeMat, metadata.center.ToVector3(metadata.height), 0,
                parent: this.rangeDisplayParentTransform);
            rangeObj.layer = LayerMask.NameToLayer("Overlay");
            return rangeObj;
        }

        /// <summary>
        /// Builds a triangle fan. Vertex 0 is the center, and each triangle has its own two rim
        /// vertices, so n triangles need 2n+1 vertices. For example, range 4 gives round(2π·4/0.4)
        /// = round(62.83) = 63 triangles of about 5.71 degrees each, with 127 vertices and 189
        /// indices.
        /// </summary>
        protected Mesh GetRangeDisplayMesh(RangeDisplayMetadata metadata)
        {
            // Rim length per triangle. Larger ranges get more triangles, so the edge stays equally
            // smooth.
            float resolution = 0.4f;
            int triangles = Mathf.RoundToInt(2 * Mathf.PI * metadata.range / resolution);
            // In degrees, as AngleAxis expects.
            float degreesPerTriangle = 360f / triangles;
            
            Vector3[] verts = new Vector3[triangles * 2 + 1];
            int[] indices = new int[triangles * 3];
            Vector2[] uvs = new Vector2[verts.Length];
            verts[0] = Vector3.zero;
            uvs[0] = new Vector2(.5f, 0);
            // Starts on the forward axis and rotates about the up axis, so the fan lies flat in
            // the XZ plane around the object's origin.
            Vector3 curVert = Vector3.forward * metadata.range;
            for (int i = 0; i < triangles; i++)
            {
                int idx = i * 2 + 1;
                verts[idx] = curVert;
                curVert = Quaternion.AngleAxis(degreesPerTriangle, Vector3.up) * curVert;
                verts[idx + 1] = curVert;
                // The v coordinate is 0 at the center and 1 at the rim, and u goes from 0 to 1
                // across each triangle.
                uvs[idx] = new Vector2(0, 1);
                uvs[idx + 1] = new Vector2(1, 1);
                int trIdx = i * 3;
                indices[trIdx] = 0;
                indices[trIdx + 1] = idx;
                indices[trIdx + 2] = idx + 1;
            }

            return new Mesh
            {
                vertices = verts,
                triangles = indices,
                uv = uvs
            };
        }

        protected Material GetRangeDisplayMaterial(RangeDisplayMetadata metadata)
        {
            return ResourceLoader<Material>.GetResource("Materials", "RangeDisplayMaterial");
        }

        public class RangeDisplayMetadata
        {
            public WorldPosition center;
            public float range;
            public float height;

            public RangeDisplayMetadata(WorldPosition center, float range, float height = 0f)
            {
                this.center = center;
                this.range = range;
                this.height = height;
            }
        }
    }
}
