/*
 * One cell of a stepped progress bar: the step counts as filled when its fill image is enabled,
 * and the fill colour can be set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscreteProgressBarStep : MonoBehaviour
{
    [SerializeField]
    protected Image fillImage;

    public bool Value
    {
        get => fillImage.enabled;
        set => fillImage.enabled = value;
    }
    
    public void SetColor(Color color)
    {
        fillImage.color = color;
    }
    
}
