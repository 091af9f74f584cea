/*
 * Any database record, identified by an integer Id.
 */
namespace ValviLix.UnityDatabase.Records
{
    public interface IRecord
    {
        int Id { get; }
    }
}
