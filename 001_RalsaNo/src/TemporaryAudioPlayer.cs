/*
 * Plays one clip as a one-shot on its AudioSource, optionally after moving to a world position.
 * Once playback is over, it calls the given callback with the source. The wait covers the clip
 * length and then any extra time the source still reports playing.
 */
using System.Collections;
using UnityEngine;
using System;

namespace RalsaNo
{
    public class TemporaryAudioPlayer : MonoBehaviour
    {
        [SerializeField]
        public AudioSource audioSource;

        private Action<AudioSource> onDone;

        public void Initialize(AudioClip clip, Action<AudioSource> onDone)
        {
            this.onDone = onDone;
            audioSource.PlayOneShot(clip);
            StartCoroutine(NotifyWhenDone(clip));
        }

        public void Initialize(AudioClip clip, Vector3 position, Action<AudioSource> onDone)
        {
            this.onDone = onDone;
            transform.position = position;
            audioSource.PlayOneShot(clip);
            StartCoroutine(NotifyWhenDone(clip));
        }

        private IEnumerator NotifyWhenDone(AudioClip clip)
        {
            // A null clip falls back to the source's assigned clip; if both are null, the timed
            // wait is zero.
            var playedClip = clip != null ? clip : audioSource.clip;
            yield return new WaitForSeconds(playedClip != null ? playedClip.length : 0f);
            while(audioSource.isPlaying)
            {
                yield return null;
            }
            onDone(audioSource);
        }
    }
}
