/*
 * Serializable mission progress: per-objective state keyed by string, plus the current objective
 * and message indexes, which both start at -1.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    [Serializable]
    public class PlayerMissionState
    {
        public Dictionary<string, object> objectiveStates;
        public int currentObjective, currentMessage;
        
        public PlayerMissionState()
        {
            objectiveStates = new Dictionary<string, object>();
            currentObjective = currentMessage = -1;
        }
    }
}
