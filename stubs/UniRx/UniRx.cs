// Stand-in for UniRx, on System.Reactive: MessageBroker delivers each published message to the
// subscribers of its type; ReactiveProperty notifies on change (and its current value on
// subscribe) and is [Serializable] for the saves; Where/Subscribe/AddTo as UniRx names
// them, so the game needs none of System.Reactive's own extension methods.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using RxObservable = System.Reactive.Linq.Observable;

namespace UniRx
{
    public class MessageBroker
    {
        public static readonly MessageBroker Default = new MessageBroker();

        private readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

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

    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return RxObservable.Where(source, predicate); }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) { return System.ObservableExtensions.Subscribe(source, onNext); }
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
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }
}

namespace UniRx.Toolkit
{
    /// <summary>Only named by the files' usings; no pooling is asked for.</summary>
    public abstract class ObjectPool<T>
    {
    }
}
