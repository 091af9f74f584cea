/*
 * Rebuilds the schedule of local notifications from the notification table on each launch. It
 * makes sure the channel exists and cancels everything pending. It then schedules each record with
 * its "#n" placeholders replaced by emoji, and moves long delays into a daily window.
 */
using System;
using System.Linq;
using Data.Records;
using ValviLix.UnityDatabase;
using UnityEngine;

namespace Zombies.Application.Services
{
    public static class NotificationService
    {
        private const string TROPHY = "🏆";
        private const string GIFT = "🎁";
        private const string ZOMBIE = "🧟‍♀️";

        public static void LaunchService(bool firstLaunch)
        {
            LocalNotification.CreateChannel();

            var allNotifications = Database.RuntimeInstance.GetTable<NotificationRecord>().Records.ToList();
            
            LocalNotification.CancelAll();

            // On launches after the first, the first record in the table is dropped, so that
            // record is only scheduled on the first launch.
            if (!firstLaunch)
            {
                allNotifications = allNotifications.Skip(1).ToList();
            }

            allNotifications.ForEach(n =>
            {
                string text = n.NotificationText;
                
                text = text
                  .Replace("#1", TROPHY)
                  .Replace("#2", GIFT)
                  .Replace("#3", ZOMBIE);

                
                DateTime deliveryDateTime = DateTime.Now.AddHours(n.Delay);
                // Delays of 12 hours or more are snapped: a time from 10:00 to before 18:00 moves
                // to 18:00 that day, a time at or after 18:00 moves to 10:00 the next day, and an
                // earlier time moves to 10:00 the same day. For example, launching at 20:00 with a
                // Delay of 24 gives 20:00 the next day, which then becomes 10:00 the day after.
                if (n.Delay >= 12)
                {
                  if (deliveryDateTime.TimeOfDay.TotalHours >= 10 && deliveryDateTime.TimeOfDay.TotalHours < 18)
                  {
                    deliveryDateTime = new DateTime(deliveryDateTime.Year, deliveryDateTime.Month, deliveryDateTime.Day, 18, 0, 0);
                  }
                  else
                  {
                    if (deliveryDateTime.TimeOfDay.TotalHours >= 18)
                    {
                      deliveryDateTime = deliveryDateTime.AddDays(1);
                    }
                    deliveryDateTime = new DateTime(deliveryDateTime.Year, deliveryDateTime.Month, deliveryDateTime.Day, 10, 0, 0);
                  }
                }

                // Converts back to seconds against a fresh Now and drops the fractional part.
                long delay = (long) (deliveryDateTime - DateTime.Now).TotalSeconds;
                
                LocalNotification.SendNotification(n.Id, delay, string.Empty, text);
            });
        }
    }
}
