/*
 * Root object for the remote notification JSON, holding the array of records.
 */
using System;
using Data.Records;

namespace Zombies.Application
{
    [Serializable]
    public sealed class NotificationsSettings
    {
        public NotificationRecord[] notificationRecords;
    }
}
