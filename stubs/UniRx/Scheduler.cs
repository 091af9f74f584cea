// Stand-in for UniRx (Reactive Extensions for Unity): main-thread schedulers and disposables.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public interface IScheduler
    {
        DateTimeOffset Now { get; }
    }

    public static class Scheduler
    {
        /// <summary>Fixed origin of the stand-in clocks; Now = Epoch + game time.</summary>
        public static readonly DateTimeOffset Epoch = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>Counts scaled game time (Time.time).</summary>
        public static IScheduler MainThread { get; } = new MainThreadScheduler(false);

        /// <summary>Counts unscaled time (Time.unscaledTime).</summary>
        public static IScheduler MainThreadIgnoreTimeScale { get; } = new MainThreadScheduler(true);

        private static readonly List<Item> items = new List<Item>();

        public static IDisposable Schedule(this IScheduler scheduler, DateTimeOffset dueTime, Action action) =>
            Schedule(scheduler, dueTime, _ => action());

        /// <summary>The action gets a delegate that schedules it again at another time; disposing cancels the whole chain.</summary>
        public static IDisposable Schedule(this IScheduler scheduler, DateTimeOffset dueTime, Action<Action<DateTimeOffset>> action)
        {
            MainThreadRunner.EnsureRegistered();
            var item = new Item { Scheduler = scheduler, Due = dueTime, Action = action };
            items.Add(item);
            return item;
        }

        internal static void Clear() => items.Clear();

        /// <summary>Runs every action whose time has come; actions scheduled meanwhile wait for the next step.</summary>
        internal static void RunDue()
        {
            foreach (var item in items.ToArray())
            {
                if (item.Disposed || item.Scheduler.Now < item.Due)
                {
                    continue;
                }
                items.Remove(item);
                try
                {
                    item.Action(next =>
                    {
                        if (!item.Disposed)
                        {
                            item.Due = next;
                            items.Add(item);
                        }
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            items.RemoveAll(i => i.Disposed);
        }

        private sealed class Item : IDisposable
        {
            public IScheduler Scheduler;
            public DateTimeOffset Due;
            public Action<Action<DateTimeOffset>> Action;
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        private sealed class MainThreadScheduler : IScheduler
        {
            private readonly bool ignoreTimeScale;
            public MainThreadScheduler(bool ignoreTimeScale) { this.ignoreTimeScale = ignoreTimeScale; }

            public DateTimeOffset Now =>
                Epoch.AddTicks((long)((double)(ignoreTimeScale ? Time.unscaledTime : Time.time) * TimeSpan.TicksPerSecond));
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose() { }
        }
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public bool IsDisposed { get; private set; }

        /// <summary>Adds the item; once this is disposed, an added item is disposed at once.</summary>
        public void Add(IDisposable item)
        {
            if (IsDisposed)
            {
                item.Dispose();
                return;
            }
            items.Add(item);
        }

        /// <summary>Disposes and removes every item; stays usable.</summary>
        public void Clear()
        {
            var all = items.ToArray();
            items.Clear();
            foreach (var item in all)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
            Clear();
        }
    }
}
