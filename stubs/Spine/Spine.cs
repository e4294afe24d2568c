// Stand-in for the Spine runtime: skeleton components keep the animation last set on a track;
// nothing is drawn or animated. The skeleton data (.json/.atlas) is art that is not here, so every
// animation is known by name with a duration of 0 until a host sets one; a track that is set keeps
// its entry (a non-looping one holds its last frame, as in Spine) until it is set again or cleared.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public Animation(float duration) { Duration = duration; }

        public float Duration { get; set; }
        public float duration { get { return Duration; } }
    }

    public class SkeletonData
    {
        private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        /// <summary>There is no data to look in, so any name answers an animation (kept, so a set duration stays).</summary>
        public Animation FindAnimation(string animationName)
        {
            if (!animations.TryGetValue(animationName, out Animation a)) animations[animationName] = a = new Animation(0f);
            return a;
        }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
    }

    public class AnimationState
    {
        private static readonly Animation EmptyAnimation = new Animation(0f);
        private readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();
        private readonly SkeletonData data;
        internal object owner;

        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { Animation = data.FindAnimation(animationName) };
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = new TrackEntry { Animation = EmptyAnimation };
            tracks[trackIndex] = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }

        public TrackEntry GetCurrent(int trackIndex) { return tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null; }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object
    {
        private readonly Spine.SkeletonData data = new Spine.SkeletonData();

        public Spine.SkeletonData GetSkeletonData(bool quiet) { return data; }
    }

    /// <summary>The state is not serialized, so a copy made by Instantiate starts with its own.</summary>
    internal static class SkeletonState
    {
        internal static Spine.AnimationState For(object owner, ref Spine.AnimationState state, SkeletonDataAsset asset)
        {
            if (state == null || state.owner != owner) state = new Spine.AnimationState(asset.GetSkeletonData(true)) { owner = owner };
            return state;
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.Graphic
    {
        private Spine.AnimationState state;

        public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
        public string startingAnimation;
        public float timeScale = 1f;

        public Spine.AnimationState AnimationState { get { return SkeletonState.For(this, ref state, skeletonDataAsset); } }
    }

    public class SkeletonAnimation : UnityEngine.MonoBehaviour
    {
        private Spine.AnimationState state;

        public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();

        public Spine.AnimationState AnimationState { get { return SkeletonState.For(this, ref state, skeletonDataAsset); } }
    }
}
