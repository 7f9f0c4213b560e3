/*
 * Declares a contract with one parameterless authorization check that returns a boolean.
 */
namespace Valvavel.Utils.Client
{
    public interface IServerAuthentication
    {
        bool Authorize();
    }
}
