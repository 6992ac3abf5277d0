/*
 * Plays music on one shared AudioSource found by reference, holding at most one current track and
 * a callback for when it ends. Definitions come from the audio.music-clips config, and unknown
 * names are defined on first use from default resource names. Simulate, called by AudioManager
 * each frame, switches a looping track to its loop clip after a countdown, detects when a track
 * has ended and fires its callback, and restarts the default playlist whenever nothing is playing.
 * PlayOnce from outside the playlist and PlayLoop stop the playlist first.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using System;


namespace RalsaNo
{
    public class MusicManager
    {
        /// <summary>
        /// If loopClipFile is present, it replaces clipFile during a looped play once
        /// loopSwitchTime seconds have counted down.
        /// </summary>
        public class MusicDef
        {
            public string clipId;
            public AudioClip clipFile;
            public float volume;

            public AudioClip loopClipFile = null;
            public float loopSwitchTime = 30;
        }

        private DefaultMusicPlayer defaultMusicPlayer;
        private Dictionary<string, MusicDef> musicDefs = new Dictionary<string, MusicDef>();
        private AudioSource musicSource;

        /// <summary>
        /// Resource name pattern: key "x" becomes "Music/x".
        /// </summary>
        private string defaultFilename = "Music/{0}";

        private float defaultVolume;

        private MusicDef currentPlaying = null;
        private Action<bool> currentOnDone = null;

        private float timeToSwitch = -1;

        public MusicManager(AudioManager audioManager)
        {
            defaultVolume = GameConfig.Config.GetValue<float>("audio.settings.music-default-volume");
            musicDefs = ConfigUtils.ParseDictionary<ConfigEntity, MusicDef>(
                GameConfig.Config.GetChild("audio.music-clips", false),
                null,
                (config, key) => 
                {
                    // The clip defaults to Music/<key> and the loop clip to Music/<key>-loop.
                    var clipFile = config.GetValueOrDefault("clip", string.Format(defaultFilename, key));
                    var clipFileLoop = config.GetValueOrDefault("loop-clip", string.Format(defaultFilename, key + "-loop"));
                    return new MusicDef()
                    {
                        clipFile = ResourceLoader<AudioClip>.GetResource("Audio", clipFile),
                        volume = config.GetValueOrDefault<float>("volume", defaultVolume),
                        clipId = key,
                        loopClipFile = ResourceLoader<AudioClip>.GetResource("Audio", clipFileLoop, true),
                        loopSwitchTime = config.GetValueOrDefault<float>("loop-switch-time", 30)
                    };
                }
            );
            musicSource = GameObjRefManager.Instance.GetRef<AudioSource>("music-player");
            defaultMusicPlayer = new DefaultMusicPlayer(this);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Only counts down for tracks started by PlayLoop that have a loop clip; otherwise
            // PlayInternal leaves timeToSwitch at -1.
            if(timeToSwitch > 0 && currentPlaying != null && currentPlaying.loopClipFile != null)
            {
                timeToSwitch -= unscaledTime;
                if(timeToSwitch <= 0)
                {
                    // The playback time carries over, so a switch at 30.2 s resumes the loop clip
                    // at 30.2 s.
                    var currentTime = musicSource.time;
                    musicSource.clip = currentPlaying.loopClipFile;
                    musicSource.time = currentTime;
                    musicSource.Play();
                }
            }

            // Recorded before the stop below, so a track that just ended is followed by the
            // configured long pause instead of the 3 s used when nothing was playing.
            var wasCurrentActive = currentPlaying != null;
            // A current track whose source has stopped counts as having ended, and its callback
            // receives true.
            if(currentPlaying != null && !musicSource.isPlaying)
            {
                StopCurrentMusic(true);
            }
            if(currentPlaying == null && !defaultMusicPlayer.IsPlaying)
            {
                var pause = wasCurrentActive ?
                    GameConfig.Config.GetValue<RangeValue>("audio.settings.background-music.long-pause").GetRandomFloat()
                    : 3;
                defaultMusicPlayer.Start(pause);
            }

            defaultMusicPlayer.Simulate(deltaTime, unscaledTime);
        }

        /// <summary>
        /// The callback is stored after PlayInternal. If PlayInternal stops a previous track, that
        /// track's callback fires, not the new one.
        /// </summary>
        public void PlayOnce(string music, Action<bool> onDone = null, bool isDefaultPlayer = false)
        {
            if(!isDefaultPlayer)
            {
                //Note: We don't stop the default player when it calls this method
                StopDefaultIfNeeded();
            }
            PlayInternal(music, false);
            currentOnDone = onDone;
        }

        public void PlayLoop(string music)
        {
            StopDefaultIfNeeded();
            PlayInternal(music, true);
        }

        public void StopMusic(string music)
        {
            // Names other than the current track are ignored, so a stale stop can't cut off
            // another song. A stopped track's callback receives false.
            if(currentPlaying?.clipId == music)
            {
                StopCurrentMusic(false);
            }
        }

        /*
         * Private members
         * */

        private void StopDefaultIfNeeded()
        {
            if(defaultMusicPlayer.IsPlaying)
            {
                defaultMusicPlayer.Stop();
            }
        }

        private void PlayInternal(string music, bool loop)
        {
            var musicDetails = GetDef(music);
            // A track that can't be resolved leaves the current music playing.
            if(musicDetails.clipFile == null)
            {
                return;
            }
            if(currentPlaying != null)
            {
                StopCurrentMusic(false);
            }
            currentPlaying = musicDetails;
            musicSource.volume = musicDetails.volume;
            musicSource.loop = loop;
            musicSource.clip = musicDetails.clipFile;
            musicSource.time = 0;
            musicSource.Play();
            // The loop clip switch is only armed for looped plays; -1 disables it.
            timeToSwitch = loop && musicDetails.loopClipFile != null ? musicDetails.loopSwitchTime : -1;
        }

        private MusicDef GetDef(string music)
        {
            // A name with no config gets Music/<name> as its clip and a loop clip resource named
            // <name>-start. It keeps MusicDef's default switch time and is cached like the others.
            if(!musicDefs.ContainsKey(music))
            {
                musicDefs[music] = new MusicDef()
                {
                    clipFile = ResourceLoader<AudioClip>.GetResource("Audio", string.Format(defaultFilename, music)),
                    volume = defaultVolume,
                    clipId = music,
                    loopClipFile = ResourceLoader<AudioClip>.GetResource("Audio", music + "-start", true)
                };
            }
            return musicDefs[music];
        }

        private void StopCurrentMusic(bool ended)
        {
            // State is cleared before the callback runs, so a callback that starts new music keeps
            // that new state.
            var previousAction = currentOnDone;
            musicSource.Stop();
            currentPlaying = null;
            currentOnDone = null;
            previousAction?.Invoke(ended);
        }
    }
}
