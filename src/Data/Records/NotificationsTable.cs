/*
 * Table type for NotificationRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class NotificationsTable : BaseTable<NotificationRecord>
    {
        public NotificationsTable()
        { }
    }
}
