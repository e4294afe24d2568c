// Stand-in for the Spine runtime: skeleton components keep the animation last set on a track;
// nothing is drawn or animated.
using System.Collections.Generic;

namespace Spine
{
    public class TrackEntry
    {
        public string Animation { get; internal set; }
        public bool Loop { get; internal set; }
    }

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { Animation = animationName, Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) { return tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null; }
    }
}

namespace Spine.Unity
{
    public class SkeletonGraphic : UnityEngine.UI.Graphic
    {
        public Spine.AnimationState AnimationState { get; } = new Spine.AnimationState();
    }
}
