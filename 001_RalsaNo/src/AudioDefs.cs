/*
 * Turns sound names into clip data from the audio.clips config section, building each entry on
 * first request and caching it by name. An entry holds either one clip or a set of sub-clips. When
 * it holds sub-clips, each request returns one of them: chosen by weighted chance, or in turn when
 * the config marks the set as ordered. Names with no config entry fall back to an Audio resource
 * of the same name at the default sfx volume.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AudioDefs
    {
        /// <summary>
        /// Filled lazily by GetClipData and never cleared. AudioManager.ResetDefs replaces the
        /// whole object to start again from config.
        /// </summary>
        protected Dictionary<string, AudioClipData> datas = new Dictionary<string, AudioClipData>();
        protected float defaultVolume;

        public AudioDefs()
        {
            defaultVolume = GameConfig.Config.GetValue<float>("audio.settings.sfx-default-volume");
        }

        public AudioClipData GetClipData(string name)
        {
            // Empty names and "quiet" mean no sound: callers get null and skip playback.
            if(string.IsNullOrEmpty(name) || name == "quiet")
            {
                return null;
            }
            if(!datas.ContainsKey(name))
            {
                var clipConfig = GameConfig.Config.GetValueOrDefault<ConfigEntity>("audio.clips." + name, null);
                datas[name] = GenClipData(clipConfig, name);
            }
            var result = datas[name];
            if(result == null)
            {
                return null;
            }
            if(result.subClips != null)
            {
                // A nextSubClip of -1 marks an unordered set, as set up in GenClipData.
                if(result.nextSubClip < 0)
                {
                    return Utils.GetRandomByChances(result.subClips);
                }
                else
                {
                    // Wraps around. With three sub-clips the order is 0, 1, 2, 0, and the counter
                    // lives on the cached parent entry, so the order continues across calls.
                    if(result.nextSubClip >= result.subClipsOrdered.Length)
                    {
                        result.nextSubClip = 0;
                    }
                    return result.subClipsOrdered[result.nextSubClip++];
                }
            }
            return result;
        }

        private AudioClipData GenClipData(ConfigEntity clipConfig, string defaultClipName)
        {
            // With no config, the requested name itself is used as the clip resource name.
            if(clipConfig == null)
            {
                return new AudioClipData()
                {
                    audioFile = GetClip(clipConfig, defaultClipName),
                    volume = defaultVolume,
                    pitch = null
                };
            }
            else
            {
                AudioClipData[] orderedSubclips;
                var subClips = GetSubClips(clipConfig, out orderedSubclips);
                // A parent with sub-clips gets no file of its own. Each sub-clip is returned as
                // its own entry with its own volume and pitch.
                return new AudioClipData()
                {
                    audioFile = subClips == null ? GetClip(clipConfig, defaultClipName) : null,
                    volume = clipConfig.GetValueOrDefault<float>("volume", defaultVolume),
                    pitch = clipConfig.GetValueOrDefault<RangeValue>("pitch", null),
                    subClips = subClips,
                    subClipsOrdered = orderedSubclips,
                    nextSubClip = clipConfig.GetValueOrDefault<bool>("ordered", false) ? 0 : -1
                };
            }
        }

        private Dictionary<AudioClipData, float> GetSubClips(ConfigEntity clipConfig, out AudioClipData[] orderedSubclips)
        {
            var subClips = clipConfig.GetValueOrDefault<ConfigEntity>("sub-clips", null);
            if(subClips == null)
            {
                orderedSubclips = null;
                return null;
            }
            var result = new Dictionary<AudioClipData, float>();
            int counter = 0;
            // Sub-clips are built with a null default name, so a sub-clip without a "clip" key
            // gets no file. GetSetupAudioSource then plays nothing for it.
            orderedSubclips = new AudioClipData[subClips.GetChildEntities().Count()];
            foreach(var subclip in subClips.GetChildEntities())
            {
                var clipData = GenClipData(subclip, null);
                // A sub-clip's weight defaults to 1 when "chance" is absent.
                result[clipData] = subclip.GetValueOrDefault<float>("chance", 1f);
                orderedSubclips[counter] = clipData;
                counter++;
            }
            return result;
        }

        private AudioClip GetClip(ConfigEntity clipConfig, string defaultClipName)
        {
            // A config without a "clip" key uses the default name; a null config also falls back
            // to it.
            var clipName = clipConfig?.GetValueOrDefault<string>("clip", defaultClipName) ?? defaultClipName;
            if(string.IsNullOrEmpty(clipName) || clipName == "quiet")
            {
                return null;
            }
            return ResourceLoader<AudioClip>.GetResource("Audio", clipName);
        }
    }
}
