/*
 * Two actions with implicit numbers: COPY is zero, the default, WAIT one.
 */
namespace AldeVel.Server
{
    public enum Action
    {
        COPY,
        WAIT
    }
}
