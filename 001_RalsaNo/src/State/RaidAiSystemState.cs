/*
 * Serializable state type with no fields; MapState still creates and stores an instance.
 */
using Infrastructure;
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class RaidAiSystemState
    {
    }
}
