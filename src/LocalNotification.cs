/*
 * Static wrapper over the Unity Android notification center that uses a single channel.
 * CreateChannel has to run before notifications are sent so that the channel exists, and explicit
 * ids let callers cancel notifications one at a time.
 */
using System;
using System.Linq;
using Unity.Notifications.Android;


public sealed class LocalNotification
{
    // Common data
    //
    private const string DEFAULT_NOTIFICATIONS_CHANNEL = "default";

    // Interface methods
    //
    public static void SendNotification(int id, long delay, string title, string message)
    {
        // FireTime is counted in seconds from the device's local clock at the moment of this call.
        AndroidNotificationCenter.SendNotificationWithExplicitID(new AndroidNotification
        { 
            Title = title,
            Text = message,
            SmallIcon = "notify_icon_small",
            LargeIcon = "notify_icon_small",
            FireTime = DateTime.Now.AddSeconds(delay)
        }, targetChannel, id);
    }

    public static void CancelNotification(int id)
    {
        AndroidNotificationCenter.CancelNotification(id);
    }

    public static void CancelAll()
    {
        AndroidNotificationCenter.CancelAllNotifications();
    }

    public static void CreateChannel()
    {
      AndroidNotificationChannel[] allChannels = AndroidNotificationCenter.GetNotificationChannels();
      
      // Registration is skipped when a channel with the target id already exists, so calling this
      // on every launch does not create it again.
      if (allChannels != null && allChannels.Any(c => c.Id == targetChannel))
        return;
      
      AndroidNotificationChannel channel = new AndroidNotificationChannel
      {
        Id = targetChannel,
        Name = targetChannel,
        Importance = Importance.High,
        LockScreenVisibility = LockScreenVisibility.Public,
        Description = "Generic notifications"
      };
      
      AndroidNotificationCenter.RegisterNotificationChannel(channel);
    }

    /// <summary>
    /// Serves as both channel id and display name, and SendNotification and CreateChannel both read
    /// it.
    /// </summary>
    private static string targetChannel = "zombies_channel";
}
