/*
 * Serves media over HTTP through a catch-all path and supplies a crossdomain.xml policy.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valvavel.WinPlayer.Contracts
{
    [ServiceContract]
    public interface IMediaStreamingServices
    {
        /// <summary>
        /// Method * accepts any HTTP verb on the wildcard path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*", UriTemplate = "{*filename}")]
        Stream GetMedia(string filename);

        [OperationContract]
        [WebGet(UriTemplate = "/crossdomain.xml")]
        Stream GetPolicy();
    }
}
