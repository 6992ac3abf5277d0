/*
 * Lazily created singleton that plays sound effects through pooled AudioSources. Camera sources
 * are parented to the manager; world sources are placed at a given point. A request looks up clip
 * data in AudioDefs, takes a pooled or new source, and applies clip, volume and pitch. A coroutine
 * then returns the source to its pool when playback ends. Looping sounds are tracked by id so they
 * can be stopped on demand or after a duration. Simulate keeps the manager, which carries the
 * AudioListener that replaces the main camera's, above the player unit and turned with the camera,
 * then advances MusicManager.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Infrastructure;
using System;

namespace RalsaNo
{
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager _instance;
        public static AudioManager Instance
        {
            get
            {
                // First access instantiates the prefab, attaches the player unit if one exists
                // yet, and runs Init. Because Init disables the main camera's listener,
                // Camera.main must exist by then.
                if(_instance == null)
                {
                    _instance = GameObject.Instantiate(ResourceLoader<AudioManager>.GetResource("Prefabs", "AudioManagerPrefab"));
                    if(PlayerCharacter.Instance?.PlayerUnit != null)
                    {
                        _instance.SetPlayerUnitObj(PlayerCharacter.Instance.PlayerUnit);
                    }
                    _instance.Init();
                }
                return _instance;
            }
        }

        [SerializeField]
        protected AudioSource worldSourcePrefab;
        [SerializeField]
        protected AudioSource cameraSourcePrefab;

        //Playing suff
        private Queue<AudioSource> cameraAudioSources = new Queue<AudioSource>();
        private Queue<AudioSource> worldAudioSources = new Queue<AudioSource>();
        private Dictionary<string, AudioClip[]> audioSets = new Dictionary<string, AudioClip[]>();
        /// <summary>
        /// Looping sources by id. A source listed here is outside its pool until its loop coroutine
        /// sees it stop and returns it.
        /// </summary>
        private Dictionary<string, AudioSource> playUntilStopSources = new Dictionary<string, AudioSource>();
        private Dictionary<string, Coroutine> playUntilStopDurationCoroutines
            = new Dictionary<string, Coroutine>();

        private Transform worldSourcesParent;
        /// <summary>
        /// Set in Init, and used as the height when converting a WorldPosition to a point in space.
        /// </summary>
        private static float worldPositionSoundHeight;

        public MusicManager MusicManager {get; private set;}
        private AudioDefs audioDefs;
        private Transform playerUnitTransform;

        public static void PlayClipAtPoint(string clipName, WorldPosition position)
        {
            Instance.PlayClipAtPointInternal(clipName, position.ToVector3(worldPositionSoundHeight));
        }

        public static void PlayClipAtPoint(string clipName, Vector3 position)
        {
            Instance.PlayClipAtPointInternal(clipName, position);
        }

        public static void PlayClipAtCamera(string clipName, Action onComplete = null)
        {
            Instance.PlayClipAtCameraInternal(clipName, onComplete);
        }

        public static void ClickSound()
        {
            PlayClipAtCamera("click");
        }

        public static void PlayError()
        {
            PlayClipAtCamera("error");
        }

        public void ResetDefs()
        {
            audioDefs = new AudioDefs();
        }

        /// <summary>
        /// The id defaults to the clip name, so starting the same name again replaces the running
        /// loop. A positive duration stops the loop after that many seconds.
        /// </summary>
        public void PlayClipLoop(string name, string id = null, float duration = 0, WorldPosition pos = null)
        {
            Func<AudioSource> getFreeSource = pos == null
                ? GetFreeCameraSource
                : (Func<AudioSource>)(() => GetFreeWorldSource(pos.ToVector3(worldPositionSoundHeight)));
            Action<AudioSource> onFinish = pos == null
                ? CameraPlayFinished
                : (Action<AudioSource>)WorldPlayFinished;


            // The new source is taken before the old loop is stopped. The old one is still playing
            // and not back in its pool, so it is never handed out again here.
            var source = GetSetupAudioSource(name, getFreeSource);

            if (id == null)
            {
                id = name;
            }
            //Stop PutUntilStop sounds
            StopAudioSource(id);


            // If the clip can't be resolved, nothing new plays, but any previous loop under this
            // id has already been stopped.
            if (source != null)
            {
                source.loop = true;
                playUntilStopSources[id] = source;
                StartCoroutine(PlayUntilStoppedCoroutine(source, onFinish));
                if (duration > 0)
                {
                    playUntilStopDurationCoroutines[id] = StartCoroutine(StopPlayingInSeconds(id, duration));
                }
            }
        }

        /// <summary>
        /// Stopping the source lets PlayUntilStoppedCoroutine notice on a later frame and pool it.
        /// Cancelling the timer keeps an old duration from stopping a newer loop that reuses the
        /// id.
        /// </summary>
        public void StopAudioSource(string id)
        {
            if (playUntilStopSources.ContainsKey(id))
            {
                playUntilStopSources[id].Stop();
                playUntilStopSources.Remove(id);
            }
            if (playUntilStopDurationCoroutines.ContainsKey(id))
            {
                StopCoroutine(playUntilStopDurationCoroutines[id]);
                playUntilStopDurationCoroutines.Remove(id);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if(playerUnitTransform != null)
            {
                // Follows the player unit at 5 units above it.
                transform.position = playerUnitTransform.position + Vector3.up * 5;
            }
            if(SystemsManager.Instance?.CameraScript != null)
            {
                // Only the yaw is copied, turned 180 degrees from the camera's.
                transform.eulerAngles = new Vector3(0, SystemsManager.Instance.CameraScript.transform.eulerAngles.y + 180, 0);
            }

            MusicManager.Simulate(deltaTime, unscaledTime);
        }

        /*
         * Private members
         * */

        private void Init()
        {
            worldPositionSoundHeight = NumericConstants.TempAudioHeight;
            audioDefs = new AudioDefs();
            MusicManager = new MusicManager(this);
            //Ensure only one listener
            Camera.main.gameObject.GetComponent<AudioListener>().enabled = false;
            // The added listener then hears sounds from the position Simulate gives the manager.
            gameObject.AddComponent<AudioListener>();
            // Keeps the followed transform current whenever the player unit changes.
            PubsubManager.Instance.onPlayerUnitSet += SetPlayerUnitObj;
        }

        protected void PlayClipAtPointInternal(string audioKey, Vector3 position)
        {
            PlayUntilDone(audioKey, () => GetFreeWorldSource(position), WorldPlayFinished);
        }

        protected void PlayClipAtCameraInternal(string audioKey, Action onComplete = null)
        {
            // The caller's onComplete runs before the source goes back to the camera pool.
            PlayUntilDone(audioKey, GetFreeCameraSource, src =>
            {
                onComplete?.Invoke();
                CameraPlayFinished(src);
            });
        }

        protected AudioSource PlayUntilDone(string name, Func<AudioSource> getFreeSource, Action<AudioSource> onDone)
        {
            var source = GetSetupAudioSource(name, getFreeSource);
            if(source != null)
            {
                source.loop = false;
                StartCoroutine(PlayUntilDoneCoroutine(source, onDone));
            }
            return source;
        }

        protected AudioSource GetSetupAudioSource(string name, Func<AudioSource> getFreeSource)
        {
            if(string.IsNullOrEmpty(name))
            {
                return null;
            }
            var defs = audioDefs.GetClipData(name);
            if(defs == null || defs.audioFile == null)
            {
                return null;
            }
            // The source is fetched only after a clip is found, so a missing clip neither creates
            // nor dequeues a source.
            var source = getFreeSource.Invoke();
            source.clip = defs.audioFile;
            source.volume = defs.volume;
            // Pitch is 1 unless the clip data holds a pitch range, in which case a random value is
            // drawn from it on each play.
            source.pitch = defs.pitch == null ? 1 : defs.pitch.GetRandomFloat();
            return source;
        }

        protected IEnumerator PlayUntilDoneCoroutine(AudioSource source, Action<AudioSource> onDone)
        {
            source.Play();
            // Waits the clip length, then polls each frame in case playback lasts longer, for
            // example at a pitch below 1.
            yield return new WaitForSeconds(source.clip.length);
            while(source.isPlaying)
            {
                yield return null;
            }
            onDone(source);
        }

        protected IEnumerator PlayUntilStoppedCoroutine(AudioSource source, Action<AudioSource> onDone)
        {
            source.Play();
            // Looping sources only end when StopAudioSource stops them.
            while(source.isPlaying)
            {
                yield return null;
            }
            onDone(source);
        }

        protected AudioSource GetFreeWorldSource(Vector3 position)
        {
            AudioSource result;
            // Reuses a finished source if one is queued, otherwise creates one under a shared
            // parent.
            if(worldAudioSources.Count > 0)
            {
                result = worldAudioSources.Dequeue();
            }
            else
            {
                result = GameObject.Instantiate(worldSourcePrefab);
                if(worldSourcesParent == null)
                {
                    // The parent is created once, on the first world source, and kept at the
                    // origin with unit scale.
                    worldSourcesParent = new GameObject("WorldAudioSources").transform;
                    worldSourcesParent.position = Vector3.zero;
                    worldSourcesParent.eulerAngles = Vector3.zero;
                    worldSourcesParent.localScale = Vector3.one;
                }
                result.transform.SetParent(worldSourcesParent);
            }
            result.transform.position = position;
            return result;
        }

        protected void WorldPlayFinished(AudioSource source)
        {
            source.Stop();
            worldAudioSources.Enqueue(source);
        }

        protected AudioSource GetFreeCameraSource()
        {
            if(cameraAudioSources.Count > 0)
            {
                return cameraAudioSources.Dequeue();
            }
            else
            {
                // New camera sources sit at the manager's own position, so they follow the
                // listener.
                var result = Instantiate(cameraSourcePrefab);
                result.transform.SetParent(transform);
                result.transform.localPosition = Vector3.zero;
                return result;
            }
        }

        protected void CameraPlayFinished(AudioSource source)
        {
            source.Stop();
            cameraAudioSources.Enqueue(source);
        }

        protected void SetPlayerUnitObj(Unit unit)
        {
            // If the unit has no game object, the previously followed transform stays in use.
            var unitGameobj = GameUtils.GetMapEntityGameobj(unit);
            if(unitGameobj != null)
            {
                playerUnitTransform = unitGameobj.transform;
            }
        }

        protected IEnumerator StopPlayingInSeconds(string id, float time)
        {
            yield return new WaitForSeconds(time);
            StopAudioSource(id);
        }
    }
}
