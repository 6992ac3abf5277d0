/*
 * Copies the main camera's Euler rotation onto this object in LateUpdate, which runs after all
 * Update calls, so the object matches the camera's orientation.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    private Transform cameraTransform;
    
    private void Start()
    {
        this.cameraTransform = Camera.main.transform;
    }

    private void LateUpdate()
    {
        this.transform.eulerAngles = cameraTransform.eulerAngles;
    }
}
