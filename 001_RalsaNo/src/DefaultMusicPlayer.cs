/*
 * Background music playlist run by enumerators stepped by hand. MusicManager calls Simulate each
 * frame, which advances mainRoutine one step. The main routine plays sets of randomly chosen
 * tracks, with a short pause between tracks and a long pause after each set. Each track or pause
 * runs as a sub-routine that temporarily takes the place of mainRoutine and hands control back
 * when it finishes. Stop ends the current track and clears the routine, and IsPlaying reports
 * this.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class DefaultMusicPlayer
    {
        public bool IsPlaying
        {
            get
            {
                return mainRoutine != null;
            }
        }

        private MusicManager musicManager;

        /// <summary>
        /// Last value passed to Simulate. PauseRoutine subtracts it on every step as the frame's
        /// elapsed time.
        /// </summary>
        private float unscaledTime;

        private IEnumerator mainRoutine;

        private RandomSelectionWithMemory<int> musicSelector;
        private int lastMusicIndex = -1;
        private string[] clips;

        private RangeValue shortPause;
        private RangeValue longPause;
        private RangeValue songCountPerSet;

        private string currentPlayingClip;

        public DefaultMusicPlayer(MusicManager musicManager)
        {
            this.musicManager = musicManager;

            var musicConfig = GameConfig.Config.GetChild("audio.settings.background-music", false);
            var prefix = musicConfig.GetValue<string>("clip-name");
            var clipsList = new List<string>();
            // Track names are the prefix followed by 1, 2, 3 and so on, for as long as a matching
            // music-clip entry exists. A gap in the numbering ends the scan.
            for(int i = 1; GameConfig.Config.HasPath($"audio.music-clips.{prefix}{i}"); i++)
            {
                clipsList.Add($"{prefix}{i}");
            }
            clips = clipsList.ToArray();
            // Each track index is given the same weight, 1.
            musicSelector = new RandomSelectionWithMemory<int>(
                clipsList.ToDictionary(x => clipsList.IndexOf(x), x => 1f), 
                0.33f);
            shortPause = musicConfig.GetValue<RangeValue>("short-pause");
            longPause = musicConfig.GetValue<RangeValue>("long-pause");
            songCountPerSet = musicConfig.GetValue<RangeValue>("set-size");
        }

        public void Start(float startPause)
        {
            // Only creates the routine; its first step runs on the next Simulate call.
            mainRoutine = MainRoutine(startPause);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.unscaledTime = unscaledTime;
            mainRoutine?.MoveNext();
        }

        public void Stop()
        {
            if(currentPlayingClip != null)
            {
                musicManager.StopMusic(currentPlayingClip);
                currentPlayingClip = null;
            }
            mainRoutine = null;
        }

        /// <summary>
        /// Swaps the wrapped sub-routine in as mainRoutine and steps it once at once. The wrapper
        /// keeps the outer routine so it can restore it later.
        /// </summary>
        private void RunSubRoutine(IEnumerator subRoutine)
        {
            var retRoutine = RunSubRoutineInternal(subRoutine, mainRoutine);
            mainRoutine = retRoutine;
            retRoutine.MoveNext();
        }

        private IEnumerator RunSubRoutineInternal(IEnumerator subRoutine, IEnumerator routineToReturn)
        {
            while(subRoutine.MoveNext())
            {
                yield return null;
            }
            // Puts the outer routine back and steps it straight away, resuming it just after the
            // yield that followed its RunSubRoutine call.
            mainRoutine = routineToReturn;
            mainRoutine.MoveNext();
        }

        private IEnumerator MainRoutine(float initialPause)
        {
            // The first step does nothing, so the initial pause starts on the following Simulate.
            yield return null;
            if(initialPause > 0)
            {
                RunSubRoutine(PauseRoutine(initialPause));
                yield return null;
            }
            while(true)
            {
                var clips = GetRandomClipList();

                while(clips.Count > 0)
                {
                    //Play clip
                    var clip = clips.Dequeue();
                    RunSubRoutine(PlayClipAndWait(clip));
                    yield return null;

                    RunSubRoutine(PauseRoutine(shortPause.GetRandomFloat()));
                    yield return null;
                }
                RunSubRoutine(PauseRoutine(longPause.GetRandomFloat()));
                yield return null;
            }
        }

        private IEnumerator PauseRoutine(float time)
        {
            while(time > 0)
            {
                time -= unscaledTime;
                yield return null;
            }
        }

        private IEnumerator PlayClipAndWait(string clip)
        {
            bool complete = false;
            currentPlayingClip = clip;
            // MusicManager calls back when the track ends or is stopped, which ends the wait.
            // isDefaultPlayer keeps PlayOnce from stopping this player.
            musicManager.PlayOnce(clip, ended => 
            {
                complete = true;
                currentPlayingClip = null;
            }, isDefaultPlayer: true);
            while(!complete)
            {
                yield return null;
            }
        }

        private Queue<string> GetRandomClipList()
        {
            var result = new Queue<string>();
            var selectedInSet = new HashSet<int>();
            var count = songCountPerSet.GetRandomInt();
            // Capped one below the track count. A set size of 5 with 4 tracks gives 3 picks, so a
            // candidate stays open even with the previous set's last track excluded. A single
            // track gives empty sets.
            if(count >= clips.Length)
            {
                count = clips.Length - 1;
            }
            for(int i = 0; i < count; i++)
            {
                // No track repeats within a set, and no set starts with the track that ended the
                // set before.
                var next = musicSelector.GetRandomKey(x => x != lastMusicIndex && !selectedInSet.Contains(x));
                lastMusicIndex = next;
                selectedInSet.Add(next);
                result.Enqueue(clips[next]);
            }
            return result;
        }
    }
}
