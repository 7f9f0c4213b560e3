/*
 * Server task kinds numbered from one, so zero names no kind.
 */
namespace AldeVel.Models
{
    public enum ServerTaskTypes
    {
        Conversion = 1,
        Core = 2
    }
}
