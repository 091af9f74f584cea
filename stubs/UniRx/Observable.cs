// Stand-in for UniRx (Reactive Extensions for Unity): observables, update streams and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Unlike the observer interface UniRx uses, this one has no OnError, so a failing stream never
    /// reaches its observer; MainThreadRunner logs the exception and ends the stream instead.
    /// </summary>
    public interface IObserver<T>
    {
        void OnNext(T value);
        void OnCompleted();
    }

    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public static class Observable
    {
        public static IObservable<long> EveryUpdate() => new StepObservable(false);

        public static IObservable<long> EveryGameObjectUpdate() => new StepObservable(false);

        public static IObservable<long> EveryLateUpdate() => new StepObservable(true);

        /// <summary>Starts the coroutine on Subscribe (first part at once); emits Unit and completes at its end.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) => new CoroutineObservable(coroutine);

        private sealed class StepObservable : IObservable<long>
        {
            private readonly bool late;
            public StepObservable(bool late) { this.late = late; }

            public IDisposable Subscribe(IObserver<long> observer)
            {
                long frame = 0;
                return MainThreadRunner.Add(late, () => { observer.OnNext(frame++); return true; });
            }
        }

        private sealed class CoroutineObservable : IObservable<Unit>
        {
            private readonly Func<IEnumerator> coroutine;
            public CoroutineObservable(Func<IEnumerator> coroutine) { this.coroutine = coroutine; }

            public IDisposable Subscribe(IObserver<Unit> observer)
            {
                var routine = new Routine(coroutine());
                Func<bool> step = () =>
                {
                    if (!routine.Advance())
                    {
                        return true;
                    }
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return false;
                };
                if (!step())
                {
                    return Disposable.Empty;
                }
                return MainThreadRunner.Add(false, step);
            }
        }
    }

    /// <summary>Runs a coroutine the way Unity does: null and unknown yields wait a step, awaitables until complete, nested enumerators first.</summary>
    internal sealed class Routine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private IStandInAwaitable waiting;

        public Routine(IEnumerator root) { stack.Push(root); }

        /// <summary>Runs until the next yield; true when the coroutine has ended.</summary>
        public bool Advance()
        {
            if (waiting != null)
            {
                if (!waiting.IsComplete)
                {
                    return false;
                }
                waiting = null;
            }
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case IStandInAwaitable awaitable:
                        waiting = awaitable;
                        return false;
                    default:
                        return false;
                }
            }
            return true;
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(new AnonymousObserver<T>(_ => { }));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonymousObserver<T>(onNext));

        private sealed class AnonymousObserver<T> : IObserver<T>
        {
            private readonly Action<T> onNext;
            public AnonymousObserver(Action<T> onNext) { this.onNext = onNext; }
            public void OnNext(T value) => onNext(value);
            public void OnCompleted() { }
        }
    }

    public static class ObserveExtensions
    {
        /// <summary>Emits the current value at once, then each change, polled every step; completes when the source is a destroyed Object.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class =>
            new ValueChangedObservable<TSource, TProperty>(source, propertySelector);

        private sealed class ValueChangedObservable<TSource, TProperty> : IObservable<TProperty> where TSource : class
        {
            private readonly TSource source;
            private readonly Func<TSource, TProperty> selector;

            public ValueChangedObservable(TSource source, Func<TSource, TProperty> selector)
            {
                this.source = source;
                this.selector = selector;
            }

            public IDisposable Subscribe(IObserver<TProperty> observer)
            {
                if (MainThreadRunner.IsDestroyed(source))
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                var last = selector(source);
                observer.OnNext(last);
                return MainThreadRunner.Add(false, () =>
                {
                    if (MainThreadRunner.IsDestroyed(source))
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    var value = selector(source);
                    if (!EqualityComparer<TProperty>.Default.Equals(value, last))
                    {
                        last = value;
                        observer.OnNext(value);
                    }
                    return true;
                });
            }
        }
    }

    /// <summary>Runs UniRx work on the engine step: update streams and coroutines, then due schedules; late streams after LateUpdate.</summary>
    internal static class MainThreadRunner
    {
        private sealed class Entry : IDisposable
        {
            public Func<bool> Step;
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        private static readonly List<Entry> updates = new List<Entry>();
        private static readonly List<Entry> lateUpdates = new List<Entry>();

        static MainThreadRunner()
        {
            EngineLoop.Updating += OnUpdating;
            EngineLoop.LateUpdating += () => Run(lateUpdates);
            EngineLoop.Resetting += () =>
            {
                updates.Clear();
                lateUpdates.Clear();
                Scheduler.Clear();
            };
        }

        /// <summary>Forces the static constructor, so UniRx work is registered on the loop before anything else of the stand-ins.</summary>
        public static void EnsureRegistered() { }

        public static bool IsDestroyed(object o) => o is UnityEngine.Object unityObject && unityObject == null;

        /// <summary>Registers a step function (return false to stop) that runs from the next step on.</summary>
        public static IDisposable Add(bool late, Func<bool> step)
        {
            var entry = new Entry { Step = step };
            (late ? lateUpdates : updates).Add(entry);
            return entry;
        }

        private static void OnUpdating()
        {
            Run(updates);
            Scheduler.RunDue();
        }

        private static void Run(List<Entry> entries)
        {
            foreach (var entry in entries.ToArray())
            {
                if (entry.Disposed)
                {
                    continue;
                }
                try
                {
                    if (!entry.Step())
                    {
                        entry.Disposed = true;
                    }
                }
                catch (Exception e)
                {
                    // As in Unity: the failing stream ends and the exception is logged.
                    entry.Disposed = true;
                    Debug.LogError(e);
                }
            }
            entries.RemoveAll(e => e.Disposed);
        }
    }
}
