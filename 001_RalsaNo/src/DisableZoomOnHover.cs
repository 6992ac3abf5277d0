/*
 * Adds this object to the camera's zoomDisabled collection while the pointer is over it, and
 * removes it on pointer exit or disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using RalsaNo;

public class DisableZoomOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (CameraScript.Instance != null)
        {
            CameraScript.Instance.zoomDisabled.Add(this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (CameraScript.Instance != null)
        {
            CameraScript.Instance.zoomDisabled.Remove(this);
        }
    }

    /// <summary>
    /// Disabling while the pointer is over the object gives no exit event, so the entry is removed
    /// here as well.
    /// </summary>
    public void OnDisable()
    {
        if (CameraScript.Instance != null)
        {
            CameraScript.Instance.zoomDisabled.Remove(this);
        }
    }
}
