// Stand-in of the Unity engine (not the engine): UnityEngine.Video — video clips and the player. There is no
// decoder: the player keeps its settings and draws nothing into its target texture.
namespace UnityEngine.Video
{
    /// <summary>Where a VideoPlayer takes its video from.</summary>
    public enum VideoSource
    {
        VideoClip = 0,
    }

    /// <summary>A video asset; only its frame size is known (set by whoever loads the clip).</summary>
    public sealed class VideoClip : Object
    {
        public uint width { get; internal set; }
        public uint height { get; internal set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }

        /// <summary>The texture the frames would be drawn into.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>Playback position in seconds.</summary>
        public double time { get; set; }

        /// <summary>Starts playback; without a decoder no frame is produced.</summary>
        public void Play()
        {
        }

        /// <summary>Stops playback and goes back to the start.</summary>
        public void Stop()
        {
            time = 0;
        }
    }
}
