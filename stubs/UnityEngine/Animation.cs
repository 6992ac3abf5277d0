// Stand-in of the Unity engine (not the engine): the animator and state machine behaviours. No animation runs:
// the animator keeps the parameters it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Drives an animation state machine from named parameters (bools, triggers).</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly HashSet<string> setTriggers = new HashSet<string>();

        /// <summary>Playback speed multiplier of the animations.</summary>
        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        /// <summary>Sets a trigger; the state machine would consume it on its next transition.</summary>
        public void SetTrigger(string name)
        {
            setTriggers.Add(name);
        }
    }

    /// <summary>Information about the animator state a behaviour is called for.</summary>
    public struct AnimatorStateInfo
    {
    }

    /// <summary>A script attached to a state of an animator's state machine; called as states are entered and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>Called when the animator leaves the state this behaviour is on.</summary>
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
