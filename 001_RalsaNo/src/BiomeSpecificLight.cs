/*
 * Tints a set of lights with a colour chosen by the biome of the displayed map, once, when the
 * object starts. Start runs as a coroutine. It checks the parallel arrays, falls back to a Light
 * on this object when none are assigned, and polls each frame until the map's biome key appears.
 * It then applies the matching colour and, optionally, the matching intensity.
 */
using System.Collections;
using System.Linq;
using Infrastructure;
using UnityEngine;
using RalsaNo;

public class BiomeSpecificLight : MonoBehaviour
{
    [SerializeField]
    protected Light[] lights = new Light[0];

    [SerializeField] protected string[] biomes = new string[0];

    [SerializeField] protected Color[] colors = new Color[0];

    [SerializeField]
    protected float[] intensities = new float[0];

    [SerializeField]
    protected bool contorlIntensity;

    private IEnumerator Start()
    {
        // biomes and colors are read by the same index, so a length mismatch stops all setup;
        // intensities is not checked here.
        if (biomes.Length != colors.Length)
        {
            Utils.LogException("BiomeSpecificLight biome list and colors list do not match");
            yield break;
        }

        if (lights.Length == 0)
        {
            // With no lights assigned, only the first Light on this same GameObject is used.
            var parent = GetComponents<Light>().FirstOrDefault();
            if (parent == null)
            {
                Debug.Log("No lights found for BiomeSpecificLight on object " + name + " with parent " + this.transform.parent?.name);
                yield break;
            }
            lights = Utils.MakeArray(parent);
        }

        var biomeKey = MapScript.DisplayedMapInstance?.Map?.GenParams?.biome?.Key;

        // Any null link in the map chain yields a null key, so this waits one frame at a time
        // until the map and its biome exist.
        while (string.IsNullOrEmpty(biomeKey))
        {
            yield return null;
            biomeKey = MapScript.DisplayedMapInstance?.Map?.GenParams?.biome?.Key;

            Debug.Log("Waiting for map biome to be set.");
        }

        // Every matching entry is applied in order, so if a biome key appears twice the later
        // entry wins.
        for (int i = 0; i < biomes.Length; i++)
        {
            if (biomes[i] != biomeKey)
                continue;
            var color = colors[i];
            foreach (var light in lights)
            {
                light.color = color;
                // intensities may be shorter than biomes; entries past its end leave the light's
                // intensity unchanged.
                if (contorlIntensity && intensities.Length > i)
                {
                    light.intensity = intensities[i];
                }
            }
        }

    }
}
