using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// How one named sound plays: its clip, volume and pitch range, or a set of variants
    /// (subClips with chance weights, subClipsOrdered in config order). nextSubClip is the next
    /// variant to play in order, or negative to pick variants randomly by chance.
    /// </summary>
    public class AudioClipData
    {
        public AudioClip audioFile;
        public float volume;
        /// <summary>
        /// Random pitch range; null plays at pitch 1.
        /// </summary>
        public RangeValue pitch;
        public Dictionary<AudioClipData, float> subClips;
        public AudioClipData[] subClipsOrdered;
        public int nextSubClip;
    }
}
