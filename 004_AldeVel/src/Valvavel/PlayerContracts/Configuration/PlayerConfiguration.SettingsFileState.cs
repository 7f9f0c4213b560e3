/*
 * Nests a private three-value enum in the partial PlayerConfiguration class, so only code within
 * that class can name it.
 */
using log4net;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using AldeVel.Models;
using AldeVel.Models.Settings;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Valvavel.PlayerContracts.Configuration
{
    public partial class PlayerConfiguration
    {
        /// <summary>
        /// With no explicit values, the members take 0, 1 and 2 in declared order, and 0 is the
        /// default for an unset field.
        /// </summary>
        private enum SettingsFileState
        {
            Missing,
            Invalid,
            Valid
        }
    }
}
