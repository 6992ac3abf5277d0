/*
 * Serializable entity class tag; explicit values keep stored numbers stable.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public enum MapEntityClassEnum
    {
        MapObject = 0,
        Unit = 1,
        Unknown = 999
    }
}
