/*
 * Two token kinds with fixed values: Jwt is 0, Reference is 1.
 */
using System.ServiceModel;

namespace AldeVel.Models
{
    public enum AccessTokenType
    {
        Jwt = 0,
        Reference = 1
    }
}
