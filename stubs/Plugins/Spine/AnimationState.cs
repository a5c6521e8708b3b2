// Stand-in for Spine's runtime animation state (Spine.AnimationState, Spine.TrackEntry): animations play on
// tracks as time is added, a looping one completes at the end of each loop, and one that does not loop
// completes and ends after its duration; clearing a track ends its animation.
using System;
using System.Collections.Generic;

namespace Spine
{
    public delegate void StartEndDelegate(AnimationState state, int trackIndex);
    public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

    public class AnimationState
    {
        readonly SkeletonData _data;
        readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public event StartEndDelegate End;
        public event CompleteDelegate Complete;

        public AnimationState(SkeletonData data)
        {
            _data = data;
        }

        /// <summary>
        /// The entry playing on the track, or null.
        /// </summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
        }

        /// <summary>
        /// Plays the named animation on the track from its start, ending the one there before.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = _data.FindAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            }
            EndTrack(trackIndex);
            while (_tracks.Count <= trackIndex)
            {
                _tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(animation, loop);
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// Ends the animation on every track.
        /// </summary>
        public void ClearTracks()
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                EndTrack(i);
            }
            _tracks.Clear();
        }

        /// <summary>
        /// Adds time to every track. Complete fires once an update with the number of loops done; an
        /// animation that does not loop then ends and leaves its track. An animation with no duration
        /// completes on each update.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                TrackEntry entry = _tracks[i];
                if (entry == null)
                {
                    continue;
                }
                entry.Time += delta;
                float duration = entry.endTime;
                int loops = duration > 0f ? (int)(entry.Time / duration) : entry._loopsDone + 1;
                if (!entry._loop)
                {
                    loops = Math.Min(loops, 1);
                }
                if (loops <= entry._loopsDone)
                {
                    continue;
                }
                entry._loopsDone = loops;
                if (Complete != null)
                {
                    Complete(this, i, loops);
                }
                if (!entry._loop && GetCurrent(i) == entry)
                {
                    EndTrack(i);
                }
            }
        }

        void EndTrack(int trackIndex)
        {
            if (GetCurrent(trackIndex) == null)
            {
                return;
            }
            _tracks[trackIndex] = null;
            if (End != null)
            {
                End(this, trackIndex);
            }
        }
    }

    public class TrackEntry
    {
        internal readonly Animation _animation;
        internal readonly bool _loop;
        internal int _loopsDone;

        internal TrackEntry(Animation animation, bool loop)
        {
            _animation = animation;
            _loop = loop;
        }

        /// <summary>
        /// Seconds played since the animation started.
        /// </summary>
        public float Time { get; set; }

        /// <summary>
        /// Time at which one play of the animation ends: its duration.
        /// </summary>
        public float endTime { get { return _animation.Duration; } }
    }
}
