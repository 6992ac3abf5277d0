using System;
using UnityEngine.Events;

namespace Infrastructure
{
    /// <summary>
    /// The callbacks a slab or button reacts with: left and right click, pointer enter and exit,
    /// and the sound played on click. Any of them may be left null.
    /// </summary>
    public class UnityActions
    {
        public UnityAction onClick;
        public UnityAction onRightClick;
        public UnityAction onHover;
        public UnityAction onUnhover;
        /// <summary>
        /// Name of the audio clip played on click; without a getter the click is silent.
        /// </summary>
        public Func<string> getClickSound;
    }
}
