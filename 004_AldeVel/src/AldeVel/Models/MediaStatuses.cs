/*
 * Media states with explicit numbers; Done is zero, so an unset value reads as Done.
 */
namespace AldeVel.Models
{
    public enum MediaStatuses
    {
        Done = 0,
        Converting = 1,
        Failed = 2
    }
}
