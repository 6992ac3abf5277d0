/*
 * Runs one of several fixed checks chosen by name from the "method" config entry. The constructor
 * looks the name up among this class's public methods and binds it to this instance as a
 * Func<bool>, so a name that is unknown, or whose method takes parameters or does not return bool,
 * makes construction throw. A check that needs settings reads them from the config on its first
 * call and keeps them in data, guarded by the single initialized flag, which suffices because each
 * instance binds one method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
public class MissionObjectiveReflectionBased : MissionObjectiveBase
{
    private ConfigEntity objectiveConfig;
    private Func<bool> checkObjective;
    private Action stepStarted;
    private Action stepEnded;

    bool initialized;
    Dictionary<string, object> data = new ();

    #region Initialization

    public MissionObjectiveReflectionBased(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        this.objectiveConfig = objectiveConfig;
        
        var methodName = objectiveConfig.GetValue<string>("method");
        // GetMethod without binding flags finds only public methods, so every check method must
        // stay public, parameterless and bool-returning.
        MethodInfo method = typeof(MissionObjectiveReflectionBased).GetMethod(methodName);
        checkObjective = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), this, method);
        
        SetTexts();
    }

    #endregion

    #region API

    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        // While SystemsManager.Instance is null the objective is incomplete, which lets the check
        // methods use it without null checks.
        if(SystemsManager.Instance == null)
        {
            return false;
        }
        return checkObjective();
    }

    public override void StepStarted()
    {
        stepStarted?.Invoke();
        
        base.StepStarted();
    }

    public override void StepEnded()
    {
        stepEnded?.Invoke();
        
        base.StepEnded();
    }

    #endregion

    #region Requirements

    /// <summary>
    /// Compares the assigned-skills stat with the configured "amount".
    /// </summary>
    public bool CheckInfrastructureAssigned()
    {
        if (!initialized)
        {
            data["amount"] = objectiveConfig.GetValue<int>("amount");
            initialized = true;
        }

        return SystemsManager.Instance.GameState.gameStats.skillsAssigned >= (int)data["amount"];
    }

    public bool CheckBuildingsUpgraded()
    {
        if (!initialized)
        {
            data["amount"] = objectiveConfig.GetValue<int>("amount");
            initialized = true;
        }

        return SystemsManager.Instance.GameState.gameStats.buildingsUpgraded >= (int)data["amount"];
    }

    public bool CheckStrategicMode()
    {
        return SystemsManager.Instance.CameraScript.isStrategicView;
    }

    /// <summary>
    /// Compares the current city map's difficulty with the configured "level".
    /// </summary>
    public bool CheckMapDifficulty()
    {
        if (!initialized)
        {
            data["level"] = objectiveConfig.GetValue<int>("level");
            initialized = true;
        }

        return SystemsManager.Instance.MapManager.CityMap.GenParams.mapDifficulty >= (int)data["level"];
    }

    public bool CheckItemCrafted()
    {
        // Counts one per qualifying craft event, whose type is in the required set or carries the
        // tag, whatever amount that event reports.
        void CraftingComplete(CraftingType craft, int amount)
        {
            if(((HashSet<CraftingType>)data["required"]).Contains(craft) || craft.HasTag((string)data["req-tag"]))
            {
                data["done-amount"] = (int)data["done-amount"] + 1; //should be +=amount but then we might skip the amount we wait for
            }    
        };

        if (!initialized)
        {
            // Reads the "craft" set, the optional "tag", the target "amount" and starts the done
            // count at 0.
            data["required"] = objectiveConfig.ParseSetType<CraftingType>("craft");
            data["req-tag"] = objectiveConfig.GetValueOrDefault<string>("tag", "NULL");
            data["amount"] = objectiveConfig.GetValue<int>("amount");
            data["done-amount"] = 0;
            PubsubManager.Instance.onItemCrafted += CraftingComplete;
            initialized = true;
        }

        // With amount 3, three qualifying craft events complete it; the handler is then removed,
        // so later crafts no longer count.
        bool result = (int)data["done-amount"] >= (int)data["amount"];
        if (result)
        {
            PubsubManager.Instance.onItemCrafted -= CraftingComplete;
        }

        return result;
    }

    /// <summary>
    /// The remaining checks read flags or states on SystemsManager; any missing part gives false
    /// through == true or the is pattern.
    /// </summary>
    public bool CheckMoveBuilding()
    {
        return SystemsManager.Instance?.BuildManager?.DidMove == true;
    }
    
    public bool CheckDreamArchives()
    {
        return SystemsManager.Instance?.PanelManager?.CurrentOpenPanel is GamepediaWindowScript;
    }

    public bool CheckDisabledBuilding()
    {
        return SystemsManager.Instance?.WasPlayerDisabled == true;
    }

    public bool CheckCartPicked()
    {
        return SystemsManager.Instance?.WasCartPicked == true;
    }
    #endregion
}
}
