using System.ServiceModel;

namespace AldeVel.Models
{
    /// <summary>
    /// The grant flows. Values follow declaration order from 0.
    /// </summary>
    public enum Flows
    {
        /// <summary>
        /// The authorization code
        /// </summary>
        AuthorizationCode,

        /// <summary>
        /// The implicit
        /// </summary>
        Implicit,

        /// <summary>
        /// The hybrid
        /// </summary>
        Hybrid,

        /// <summary>
        /// The client credentials
        /// </summary>
        ClientCredentials,

        /// <summary>
        /// The resource owner
        /// </summary>
        ResourceOwner,

        /// <summary>
        /// The custom
        /// </summary>
        Custom,
    }
}
