// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: a director keeps its asset and
// bindings; Play runs it on the frame clock for the asset's duration, then it stops. Nothing is
// animated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public struct PlayableBinding
    {
        public PlayableBinding(string streamName, Object sourceObject) { this.streamName = streamName; this.sourceObject = sourceObject; }

        public string streamName { get; private set; }
        public Object sourceObject { get; private set; }
    }

    public abstract class PlayableAsset : Object
    {
        public abstract IEnumerable<PlayableBinding> outputs { get; }
        public abstract double duration { get; }
    }

    public class PlayableDirector : Behaviour, Engine.ITicked
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

        private double time;

        public PlayableAsset playableAsset;

        public PlayState state { get; private set; }

        public void Play()
        {
            time = 0;
            state = PlayState.Playing;
        }

        public void Stop()
        {
            time = 0;
            state = PlayState.Paused;
        }

        public void SetGenericBinding(Object key, Object value) { if (key != null) bindings[key] = value; }

        void Engine.ITicked.FixedTick() { }

        void Engine.ITicked.Tick()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            // This stub stops the director once its time reaches the asset's duration, or on the
            // first tick with no asset. Unity's director instead follows its extrapolationMode,
            // which can hold the last frame or loop.
            if (playableAsset == null || time >= playableAsset.duration) Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<PlayableBinding> bindings = new List<PlayableBinding>();

        public double fixedDuration;

        public override IEnumerable<PlayableBinding> outputs { get { return bindings; } }
        public override double duration { get { return fixedDuration; } }

        /// <summary>Host: adds an output track (the engine reads them from the asset file).</summary>
        public void AddOutput(string streamName, Object sourceObject) { bindings.Add(new PlayableBinding(streamName, sourceObject)); }
    }
}
