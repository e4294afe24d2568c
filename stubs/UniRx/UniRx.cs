// Stand-in for UniRx, on System.Reactive: MessageBroker delivers each published message to the
// subscribers of its type (a new frame loop, Engine.Reset, starts it with none); ReactiveProperty
// notifies on change (and its current value on subscribe) and is [Serializable] for the saves;
// the operators as UniRx names them, so the game needs none of System.Reactive's own extension
// methods. Time runs on the frame clock, never on threads: Timer, Buffer and Take(TimeSpan) use a
// virtual-time scheduler that each frame advances to Time.time; EveryUpdate, TimerFrame and
// ObserveEveryValueChanged are polled once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using UnityEngine;
using RxObservable = System.Reactive.Linq.Observable;

namespace UniRx
{
    public class MessageBroker
    {
        public static readonly MessageBroker Default = new MessageBroker();

        private readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        public MessageBroker() { Engine.Resetting += subjects.Clear; }

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out object subject)) ((Subject<T>)subject).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out object subject))
            {
                subject = new Subject<T>();
                subjects[typeof(T)] = subject;
            }
            return (IObservable<T>)subject;
        }
    }

    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public enum FrameCountType { Update }

    /// <summary>
    /// The frame clock: Engine.Updating advances the scheduler to Time.time and then runs the
    /// per-frame pollers in the order they were added. One that throws is logged and dropped, as a
    /// stream that throws ends in UniRx.
    /// </summary>
    internal static class FrameClock
    {
        private static HistoricalScheduler scheduler = new HistoricalScheduler(Now);
        private static readonly List<Func<bool>> pollers = new List<Func<bool>>();

        static FrameClock()
        {
            Engine.Updating += Tick;
            Engine.Resetting += () =>
            {
                scheduler = new HistoricalScheduler(Now);
                pollers.Clear();
            };
        }

        /// <summary>Time.time on the scheduler's clock (a little ahead, so float steps don't lose a frame).</summary>
        private static DateTimeOffset Now { get { return DateTimeOffset.MinValue + TimeSpan.FromSeconds(Time.time + 1e-4); } }

        internal static IScheduler Scheduler { get { return scheduler; } }

        /// <summary>Runs the poller from the next frame on, each frame, until it answers false.</summary>
        internal static IDisposable EveryFrame(Func<bool> poller)
        {
            pollers.Add(poller);
            return Disposable.Create(() => pollers.Remove(poller));
        }

        private static void Tick()
        {
            DateTimeOffset now = Now;
            for (int tries = 0; tries < 100; tries++)
            {
                try
                {
                    if (now > scheduler.Now) scheduler.AdvanceTo(now);
                    break;
                }
                catch (Exception ex)
                {
                    scheduler.Stop();
                    Debug.LogException(ex);
                }
            }
            foreach (Func<bool> poller in pollers.ToList())
            {
                if (!pollers.Contains(poller)) continue;
                bool more;
                try
                {
                    more = poller();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    more = false;
                }
                if (!more) pollers.Remove(poller);
            }
        }
    }

    public static class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime) { return RxObservable.Timer(dueTime, FrameClock.Scheduler); }

        /// <summary>The frame count, once a frame from the next one on.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return RxObservable.Create<long>(observer => FrameClock.EveryFrame(() =>
            {
                observer.OnNext(Time.frameCount);
                return true;
            }));
        }

        /// <summary>Once a frame, as the frame loop runs one fixed step a frame.</summary>
        public static IObservable<long> EveryFixedUpdate() { return EveryUpdate(); }

        /// <summary>Emits once after the given number of frames, then completes.</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return RxObservable.Create<long>(observer =>
            {
                int left = dueTimeFrameCount;
                return FrameClock.EveryFrame(() =>
                {
                    if (--left > 0) return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                });
            });
        }

        /// <summary>
        /// The selector's value at once, then each frame that it changes. Ends when the source is a
        /// Unity object that has been destroyed.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class
        {
            return RxObservable.Create<TProperty>(observer =>
            {
                TProperty last = propertySelector(source);
                observer.OnNext(last);
                return FrameClock.EveryFrame(() =>
                {
                    if (source is UnityEngine.Object o && o == null)
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    TProperty current = propertySelector(source);
                    if (!EqualityComparer<TProperty>.Default.Equals(current, last))
                    {
                        last = current;
                        observer.OnNext(current);
                    }
                    return true;
                });
            });
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return RxObservable.Where(source, predicate); }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return RxObservable.Select(source, selector); }

        public static IObservable<T> Take<T>(this IObservable<T> source, TimeSpan duration) { return RxObservable.Take(source, duration, FrameClock.Scheduler); }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return RxObservable.Do(source, onNext); }

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) { return RxObservable.Do(source, _ => { }, onCompleted); }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) { return RxObservable.Buffer(source, timeSpan, FrameClock.Scheduler); }

        /// <summary>Subscribes again on completion, as long as the last run emitted something.</summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source)
        {
            return RxObservable.Create<T>(observer =>
            {
                var current = new SerialDisposable();
                bool stopped = false;
                Action run = null;
                run = () =>
                {
                    bool emitted = false;
                    current.Disposable = source.Subscribe(System.Reactive.Observer.Create<T>(
                        v => { emitted = true; observer.OnNext(v); },
                        observer.OnError,
                        () =>
                        {
                            if (emitted && !stopped) run();
                            else observer.OnCompleted();
                        }));
                };
                run();
                return Disposable.Create(() =>
                {
                    stopped = true;
                    current.Dispose();
                });
            });
        }

        /// <summary>Holds the source's latest value and notifies on change.</summary>
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            var property = new ReactiveProperty<T>();
            source.Subscribe(System.Reactive.Observer.Create<T>(v => property.Value = v));
            return property;
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) { return System.ObservableExtensions.Subscribe(source); }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) { return System.ObservableExtensions.Subscribe(source, onNext); }
    }

    public static class UnityUIComponentExtensions
    {
        /// <summary>Emits on each click, while subscribed.</summary>
        public static IObservable<Unit> OnClickAsObservable(this UnityEngine.UI.Button button)
        {
            return RxObservable.Create<Unit>(observer =>
            {
                UnityEngine.Events.UnityAction listener = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(listener);
                return Disposable.Create(() => button.onClick.RemoveListener(listener));
            });
        }
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the component's GameObject is destroyed.</summary>
        public static T AddTo<T>(this T disposable, UnityEngine.Component component) where T : IDisposable
        {
            bool done = false;
            component.gameObject.ComponentDestroyed += c =>
            {
                if (done || !(c is UnityEngine.Transform)) return;
                done = true;
                disposable.Dispose();
            };
            return disposable;
        }

        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }

    public class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();
        public int Count { get { return inner.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(IDisposable item) { inner.Add(item); }
        public void Clear() { inner.Clear(); }
        public bool Contains(IDisposable item) { return inner.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { inner.CopyTo(array, arrayIndex); }
        public bool Remove(IDisposable item) { return inner.Remove(item); }
        public void Dispose() { inner.Dispose(); }
        public IEnumerator<IDisposable> GetEnumerator() { return inner.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        private T value;

        [NonSerialized]
        private Subject<T> changed;

        public ReactiveProperty() { }

        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changed?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (changed == null) changed = new Subject<T>();
            observer.OnNext(value);
            return changed.Subscribe(observer);
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }
}

namespace UniRx.Triggers
{
    /// <summary>Only named by a file's usings; no trigger is asked for.</summary>
    public static class ObservableTriggerExtensions
    {
    }
}

namespace UniRx.Toolkit
{
    /// <summary>Only named by the files' usings; no pooling is asked for.</summary>
    public abstract class ObjectPool<T>
    {
    }
}
