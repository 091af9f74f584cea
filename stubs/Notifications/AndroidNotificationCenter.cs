// Stand-in for Unity Mobile Notifications (Unity.Notifications.Android, a device): channels and notifications kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        /// <summary>
        /// Only High exists here; the Unity package's Importance also has None, Low and Default.
        /// </summary>
        High
    }

    public enum LockScreenVisibility
    {
        /// <summary>
        /// The Unity package also offers Private and Secret.
        /// </summary>
        Public
    }

    /// <summary>
    /// Only five of the Unity package's notification properties exist here; the package also has
    /// others, such as Color and ShouldAutoCancel.
    /// </summary>
    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string SmallIcon { get; set; }
        public string LargeIcon { get; set; }
        public DateTime FireTime { get; set; }
    }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }
        public LockScreenVisibility LockScreenVisibility { get; set; }
    }

    /// <summary>Stand-in: a notification as scheduled.</summary>
    public sealed class ScheduledNotification
    {
        public int Id { get; internal set; }
        public AndroidNotification Notification { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public static class AndroidNotificationCenter
    {
        private static readonly List<AndroidNotificationChannel> channels = new List<AndroidNotificationChannel>();
        private static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();

        static AndroidNotificationCenter()
        {
            EngineLoop.Resetting += () =>
            {
                channels.Clear();
                scheduled.Clear();
            };
        }

        /// <summary>Stand-in: the notifications scheduled and not cancelled.</summary>
        public static IReadOnlyList<ScheduledNotification> Scheduled => scheduled;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            channels.RemoveAll(c => c.Id == channel.Id);
            channels.Add(channel);
            Debug.Log("Notifications: channel registered: " + channel.Id);
        }

        public static AndroidNotificationChannel[] GetNotificationChannels() => channels.ToArray();

        /// <summary>A notification sent again with the same id replaces the scheduled one.</summary>
        public static void SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id)
        {
            scheduled.RemoveAll(n => n.Id == id);
            scheduled.Add(new ScheduledNotification { Id = id, Notification = notification, ChannelId = channelId });
            Debug.Log("Notifications: #" + id + " on " + channelId + " at " + notification.FireTime.ToString("u") + ": " + notification.Title + " " + notification.Text);
        }

        public static void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.Id == id);
            Debug.Log("Notifications: #" + id + " cancelled");
        }

        public static void CancelAllNotifications()
        {
            scheduled.Clear();
            Debug.Log("Notifications: all cancelled");
        }
    }
}
