/*
 * Flickers a renderer's emission by scaling the emission colour captured at first initialization.
 */
using UnityEngine;

public class FlickeringEmissive : FlickeringBase
{
    [SerializeField]
    protected Renderer rend;

    private Material mat;

    private Color maxVal;

    protected override void Initialize()
    {
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the material do not flicker.
        mat = rend.material;
        maxVal = mat.GetColor("_EmissionColor");
    }

    protected override void SetLightVal(float val)
    {
        mat.SetColor("_EmissionColor", maxVal * val);
    }
}
