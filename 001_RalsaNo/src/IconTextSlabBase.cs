/*
 * Abstract icon-text slab that leaves Initialize, which takes data, actions and optional
 * properties, to subclasses.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public abstract class IconTextSlabBase : SlabBaseScript<IIconTextSlabData>
    {
        public abstract void Initialize(IIconTextSlabData obj, UnityActions actions, object[] properties=null);

    }
}
