/*
 * Exposes one Authorize check returning a bool.
 */
namespace Valvavel.Utils.Client
{
    public interface IServerAuthentication
    {
        bool Authorize();
    }
}
