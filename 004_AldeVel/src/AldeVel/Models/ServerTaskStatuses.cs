/*
 * Server task states numbered zero to six; Queued is the default.
 */
namespace AldeVel.Models
{
    public enum ServerTaskStatuses
    {
        Queued = 0,
        Running = 1,
        Finished = 2,
        RunFailed = 3,
        Aborted = 4,
        Failed = 5,
        Cancelled = 6
    }
}
