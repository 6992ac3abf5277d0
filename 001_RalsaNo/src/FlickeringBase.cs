/*
 * Drives a repeating flicker cycle and passes a strength between minStrength and 1 to SetLightVal
 * each frame; subclasses override SetLightVal to apply it. Each cycle holds full strength for a
 * random delay, fades down over half of flickerTime, holds minStrength for offTime, then fades
 * back up over the other half. StartLoop picks new random lengths when a cycle ends. Time advances
 * by simulation frame time, so the flicker pauses while that is zero. Initialize runs only on the
 * first enable, and disabling restores full strength.
 */
using System;
using UnityEngine;
using RalsaNo;

public class FlickeringBase : MonoBehaviour
{
    [SerializeField] 
    protected float delayMin;

    [SerializeField]
    protected float delayMax = 3f;

    [SerializeField] 
    protected float offTimeMin;

    [SerializeField]
    protected float offTimeMax;
    [SerializeField]
    protected float flickerTimeMin = 0.1f;
    [SerializeField]
    protected float flickerTimeMax = 0.3f;

    [SerializeField] 
    protected float minStrength = 0.3f;

    protected float time;

    protected float flickerTime;

    protected float delayTime;

    protected float offTime;

    protected bool initialized;
    
    protected virtual void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
            initialized = true;
        }
        StartLoop();
    }

    protected virtual void Update()
    {
        var val = GetTimeValue();
        SetLightVal(val);
        AdvanceTime();
    }

    protected virtual void OnDisable()
    {
        SetLightVal(1f);
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void SetLightVal(float val)
    {
    }
    
    
    
    protected void StartLoop()
    {
        time = 0f;
        flickerTime = UnityEngine.Random.Range(flickerTimeMin, flickerTimeMax);
        delayTime = UnityEngine.Random.Range(delayMin, delayMax);
        offTime = UnityEngine.Random.Range(offTimeMin, offTimeMax);
    }

    protected void AdvanceTime()
    {

        time += TimeManager.SimulationFrameTime > 0f ? TimeManager.SimulationFrameTime : 0f;
        if (time > delayTime + flickerTime + offTime)
        {
            StartLoop();
        }
    }

    protected float GetTimeValue()
    {
        if (time < delayTime)
            return 1f;
        var halfFlick = flickerTime / 2f;
        var halfPoint = delayTime + halfFlick;
        if (time < halfPoint)
        {
            // Fade down: with delayTime 1 and flickerTime 0.2, time 1.05 gives (1.1 - 1.05) / 0.1
            // = 0.5, halfway between minStrength and 1.
            return Mathf.Lerp(minStrength, 1f, (halfPoint - time) / halfFlick);
        }
        if (time < halfPoint + offTime)
            return minStrength;

        return Mathf.Lerp(minStrength, 1f, (time - halfPoint - offTime) / halfFlick);
    }
}
