/*
 * Static front for analytics that passes each event to every registered AnalyticsInstance.
 * Initialize must run first. Until then every Log call is dropped, and CheckInit reports only the
 * first such attempt. Most events are forwarded at once inside a try block, so an exception from a
 * backend is logged and never reaches the caller. Building counts instead build up in buildAmounts
 * and are sent when OnGameUpdate runs, one call per construction type, and are then cleared.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public static class AnalyticsManager
    {
        /// <summary>
        /// Backends in the order events reach them. Only Initialize fills this list.
        /// </summary>
        private static List<AnalyticsInstance> analyticsInstances;
        
        /// <summary>
        /// Gate checked by OnGameUpdate and by CheckInit. It becomes true only at the end of
        /// Initialize.
        /// </summary>
        private static bool initialized = false;
        
        /// <summary>
        /// Running totals per construction type, waiting for the next OnGameUpdate. The field is
        /// public, so other code can read or change it between flushes.
        /// </summary>
        public static Dictionary<ConstructionType, int> buildAmounts;

        /// <summary>
        /// Each call creates fresh backends and an empty buildAmounts, which throws away any totals
        /// that were not yet flushed.
        /// </summary>
        public static void Initialize()
        {
            analyticsInstances = new List<AnalyticsInstance>();
            analyticsInstances.Add(new GameAnalyticsInstance());
            analyticsInstances.Add(new GoogleAnalyticsInstance());
            buildAmounts = new Dictionary<ConstructionType, int>();
            initialized = true;
        }

        /// <summary>
        /// Flushes buildAmounts: for each construction type, every backend gets one
        /// LogBuildingBuilt call with the summed amount. The two timing arguments are not read
        /// here.
        /// </summary>
        public static void OnGameUpdate(float deltaTime, float unscaledTime)
        {
            // Before Initialize, buildAmounts is null, so the Clear below would throw without this
            // return.
            if (!initialized)
            {
                return;
            }
            try
            {
                foreach (var kvPair in buildAmounts)
                {
                    foreach (var analyticsInstance in analyticsInstances)
                    {
                        analyticsInstance.LogBuildingBuilt(kvPair.Key, kvPair.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            // Clear runs even when a backend threw, so those totals are dropped rather than sent
            // again on the next update.
            buildAmounts.Clear();
        }

        public static void LogMissionStarted(PlayerMissionType mission)
        {
            if (!CheckInit())
                return;
            
            // The loop sits inside the try, so a backend that throws skips the backends after it
            // for this event. The error is only logged.
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogMissionStarted(mission);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        public static void LogMissionComplete(PlayerMissionType mission)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogMissionComplete(mission);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LogObjectiveStarted(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogObjectiveStarted(mission, objective);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        public static void LogObjectiveComplete(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogObjectiveComplete(mission, objective);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LogCraftingComplete(CraftingType recipe)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogCraftingComplete(recipe);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LogBuildingBuilt(ConstructionType construction, int amount)
        {
            if (!CheckInit())
                return;

            // Adds to the pending total instead of sending. For example, calls with 2 and then 3
            // for the same type raise the pending total by 5, and all of it goes out as one call
            // on the next flush.
            buildAmounts[construction] = buildAmounts.GetOrDefault(construction) + amount;
        }

        public static void LogMapStarted(MapGenParams genParams)
        {
            if (!CheckInit())
                return;
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogMapStarted(genParams);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }        
        
        public static void LogMapEnded(MapGenParams genParams)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogMapEnded(genParams);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void LogNewGame(bool tutorialOn, bool relaxedOn)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogNewGame(tutorialOn, relaxedOn);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Overload that sends a numeric value with the event name, unchanged, to every backend.
        /// </summary>
        public static void LogGenericEvent(string ev, long val)
        {
            if (!CheckInit())
                return;
            
            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogGenericEvent(ev, val);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        public static void LogGenericEvent(string ev)
        {
            if (!CheckInit())
                return;

            try
            {
                foreach (var analyticsInstance in analyticsInstances)
                {
                    analyticsInstance.LogGenericEvent(ev);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Set after the first report, so repeated calls before Initialize do not flood the log.
        /// </summary>
        private static bool noInitReported = false;
        /// <summary>
        /// Returns whether Initialize has run. When it has not, the first failing call reports
        /// through Utils.LogException and later ones stay silent.
        /// </summary>
        static bool CheckInit()
        {
            if (!initialized) {
                if (!noInitReported)
                {
                    Utils.LogException("Attempt at analytics but not initialized");
                    noInitReported = true;
                }
                return false;
            }
            return true;
        }
    }
}
