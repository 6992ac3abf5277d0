using System;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Sits on an animated weapon model; its attack animation calls CreateProjectile at the moment
    /// the shot leaves, which runs the callback the weapon handed over.
    /// </summary>
    public class AttackCallbackScript : MonoBehaviour
    {
        public Action createProjectileCallback;

        /// <summary>
        /// Called by the animation event. Each callback runs once.
        /// </summary>
        public void CreateProjectile()
        {
            var callback = createProjectileCallback;
            createProjectileCallback = null;
            callback?.Invoke();
        }
    }
}
