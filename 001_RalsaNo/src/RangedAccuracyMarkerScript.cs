/*
 * Shows a two-line aim cone under a parent transform. CreateObject makes an instance from the
 * prefab, turns it toward the given facing and opens the lines by the given angle. LateUpdate
 * keeps it level every frame.
 */
namespace RalsaNo
{
    using UnityEngine;

    public class RangedAccuracyMarkerScript : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] lines = new GameObject[2];

        private void LateUpdate()
        {
            // Runs after Update and drops pitch and roll while keeping yaw, so the marker stays
            // level even when its parent tilts.
            this.transform.eulerAngles = new Vector3(0, this.transform.eulerAngles.y, 0);
        }


        public static RangedAccuracyMarkerScript CreateObject(Transform parent, Vector3 facing, float angle)
        {
            RangedAccuracyMarkerScript prefab =
                Infrastructure.ResourceLoader<RangedAccuracyMarkerScript>.GetResource(
                    "Prefabs/Markers", "RangedAccuracyMarkerPrefab");
            RangedAccuracyMarkerScript newInstance = GameObject.Instantiate(prefab);
            newInstance.transform.SetParent(parent);
            // Restores the prefab's scale, because SetParent keeps the world transform and would
            // otherwise change the local scale under a scaled parent.
            newInstance.transform.localScale = prefab.transform.localScale;
            newInstance.transform.localPosition = Vector3.zero;
            newInstance.transform.forward = facing;

            newInstance.SetAngle(angle);

            return newInstance;
        }

        public void SetAngle(float angle)
        {
            // The two lines mirror each other about the facing, so the cone spans twice the angle:
            // 15 puts the lines at +15 and -15 degrees.
            this.lines[0].transform.localEulerAngles = new Vector3(0f, angle, 0f);
            this.lines[1].transform.localEulerAngles = new Vector3(0f, -angle, 0f);
        }
    }
}
