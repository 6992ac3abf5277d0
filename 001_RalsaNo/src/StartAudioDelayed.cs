/*
 * Keeps the assigned AudioSource paused when the object starts, then plays it after the configured
 * delay in seconds and logs the object's name.
 */
using UnityEngine;
using System.Collections;

namespace RalsaNo
{
    public class StartAudioDelayed : MonoBehaviour
    {
        [SerializeField]
        public AudioSource audioSource;
        [SerializeField]
        public float delay;
        
        private IEnumerator Start()
        {
            audioSource.Pause();
            yield return new WaitForSeconds(delay);
            Debug.Log("Starting audio " + name);
            audioSource.Play();
        }
    }
}
