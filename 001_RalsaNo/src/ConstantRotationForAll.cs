/*
 * Keeps every live instance pointed along one shared static forward direction. Instances register
 * in Start and leave in OnDestroy, and SetRotationForAll stores a new direction and then re-aims
 * each registered object.
 */
using System.Collections.Generic;
using UnityEngine;


public class ConstantRotationForAll : MonoBehaviour
{
    public static HashSet<ConstantRotationForAll> allObjects = new HashSet<ConstantRotationForAll>();

    public static Vector3 forwardDirection = Vector3.forward;
    
    private void Start()
    {
        allObjects.Add(this);
        SetRotation();
    }

    private void OnDestroy()
    {
        allObjects.Remove(this);
    }

    public void SetRotation()
    {
        transform.forward = forwardDirection;
    }

    public static void SetRotationForAll(Vector3 newForward)
    {
        // Stored first so that objects starting later also pick up the new direction.
        forwardDirection = newForward;
        foreach (var obj in allObjects)
            obj.SetRotation();
    }
}
