/*
 * A database row for one notification, with its id, text and delay. All three are filled through
 * Unity serialization. The id and the delay are read-only, while code can replace the text through
 * the setter.
 */
using System;

using UnityEngine;

using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class NotificationRecord : BaseRecord
    {
        [SerializeField]
        private int notificationId;
        [SerializeField]
        private string notificationText;
        /// <summary>
        /// Hours from the launch to the notification.
        /// </summary>
        [SerializeField]
        private int delay;

        public int NotificationId
        {
            get { return notificationId; }
        }

        public string NotificationText
        {
            get { return notificationText; }
            set { notificationText = value; }
        }

        public int Delay
        {
            get { return delay; }
        }
    }
}
