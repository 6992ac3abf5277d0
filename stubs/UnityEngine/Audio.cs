// Stand-in of the Unity engine (not the engine): audio — clips, sources, listener and mixer. No sound is made:
// a source only keeps track of what would be playing and where it would be in the clip, on the unscaled clock.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An audio asset. Only its length is known; no samples are held.</summary>
    public sealed class AudioClip : Object
    {
        /// <summary>Length of the clip in seconds (set by whoever loads the clip).</summary>
        public float length { get; internal set; }
    }

    /// <summary>Marks the object that hears the scene's audio (the camera, normally).</summary>
    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// Plays a clip. Playing takes clip.length / pitch seconds of unscaled time (Time.unscaledTime); a looping
    /// source plays until stopped. One-shots play alongside the clip and count in isPlaying.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        // Playback position in the clip (seconds) at unscaled time markTime.
        private float position;
        private float markTime;
        private bool started;
        private bool paused;
        // Unscaled time at which the last one-shot ends.
        private float oneShotsEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        /// <summary>Playback position in seconds; setting it moves the playback (or the start of the next Play).</summary>
        public float time
        {
            get
            {
                if (!started || paused)
                {
                    return position;
                }
                float pos = position + (Time.unscaledTime - markTime) * Mathf.Abs(pitch);
                float length = clip == null ? 0f : clip.length;
                if (loop)
                {
                    return length > 0f ? pos % length : 0f;
                }
                return Mathf.Min(pos, length);
            }
            set
            {
                position = value;
                markTime = Time.unscaledTime;
            }
        }

        /// <summary>True while the clip plays (not paused, not at its end) or a one-shot is still sounding.</summary>
        public bool isPlaying
        {
            get { return ClipPlaying() || Time.unscaledTime < oneShotsEnd; }
        }

        /// <summary>Plays the clip from the current time, or from the start when the last play ran to the end.</summary>
        public void Play()
        {
            if (started && !paused && !ClipPlaying())
            {
                position = 0f;
            }
            else
            {
                position = time;
            }
            markTime = Time.unscaledTime;
            started = clip != null;
            paused = false;
        }

        /// <summary>Holds the playback at the current time; Play resumes from there.</summary>
        public void Pause()
        {
            position = time;
            paused = true;
        }

        /// <summary>Stops the clip and the one-shots; the next Play starts from the beginning.</summary>
        public void Stop()
        {
            started = false;
            paused = false;
            position = 0f;
            oneShotsEnd = float.NegativeInfinity;
        }

        /// <summary>Plays the given clip once, on top of whatever the source plays, without changing clip.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }
            float end = Time.unscaledTime + clip.length / Mathf.Abs(pitch);
            oneShotsEnd = Mathf.Max(oneShotsEnd, end);
        }

        private bool ClipPlaying()
        {
            if (!started || paused || clip == null)
            {
                return false;
            }
            return loop || time < clip.length;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>An audio mixer; keeps the values of its exposed parameters (volumes in dB, for instance).</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter; true when it was set.</summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }
    }
}
