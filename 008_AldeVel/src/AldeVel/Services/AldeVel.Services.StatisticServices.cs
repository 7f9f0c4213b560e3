/*
 * Declares a WCF service contract that receives statistic reports as JSON.
 */
using AldeVel.Entities;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace AldeVel.Services
{
    [ServiceContract]
    public interface IStatisticServices
    {
        /// <summary>
        /// WrappedRequest means the JSON body must be an object holding the list under a property
        /// named report, after the parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "report",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void Report(List<StatisticReport> report);
    }





}
