/*
 * Defines two WCF service contracts for the Windows player. IWidgetServices is a plain operation
 * contract with no HTTP attributes. IPlayerServices is bound to HTTP through WebGet and WebInvoke
 * and covers files, settings, display, audio and video, packages and configuration. Most of its
 * WebInvoke operations use WrappedRequest, so the JSON body carries each parameter as a named
 * member.
 */
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Utils;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using AldeVel.Models;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
namespace Valvavel.WinPlayer.Contract
{
    /// <summary>
    /// StartPlayer and StopPlayer take no arguments here, whereas IPlayerWatchGuardServices takes
    /// an identifier and a process id.
    /// </summary>
    [ServiceContract]
    public interface IWidgetServices
    {
        [OperationContract]
        void StartPlayer();
        [OperationContract]
        void StopPlayer();
        [OperationContract]
        void ShowBlankScreen();
        [OperationContract]
        void HideBlankScreen();
        [OperationContract]
        void StopWatchGuard();
    }
    [ServiceContract]
    public interface IPlayerServices
    {
        /// <summary>
        /// The {*filename} wildcard captures the rest of the path, slashes included, so a GET for
        /// base/clips/a.mp4 binds filename to clips/a.mp4.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{*filename}")]
        Stream GetMedia(string filename);

        /// <summary>
        /// Marked GET with WrappedRequest, but it has no parameters, so nothing is read from a
        /// body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method="GET", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        List<WinPlayer.Definitions.MediaFile> GetFiles();
        
        /// <summary>
        /// With no Method or UriTemplate, WebInvoke means a POST to a URI named after the method.
        /// The body is wrapped, for example {"filename":"a.mp4"}.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        long GetFileSize(string filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool DeleteFile(string filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool ExistsFile(string filename);

        /// <summary>
        /// The explicit template equals the default one. size travels as a string, as in
        /// DownloadFile.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "MoveFile", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool MoveFile(string source, string destination, string size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool DownloadFile(string source, string destination, string size);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        string ReadTextFromFile(string fileName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        void WriteTextToFile(string fileName, string text);

        /// <summary>
        /// WebGet answers HTTP GET. With no template, parameters would come from the query string,
        /// and this operation has none.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        List<SystemValue> GetSystemReport();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool SetDisplayState(bool state);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool TakeScreenshot(string destination);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool SetScreenBackground(string color);
        
        [OperationContract]
        [WebGet(ResponseFormat=WebMessageFormat.Json)]
        Settings GetDefaultSettings();

        /// <summary>
        /// Settings arrive as JSON text inside the JSON body, not as a typed object. PlayVideo and
        /// PlayAudio take their data the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateSettings(string jsonData);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool SendHeartbeat();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool Restart();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetVersion();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool SetVolume(int level);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        WPFScreen[] GetAllScreens();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
		string GetLocalFileUrl(string media);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetMediaUrl();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool RunScript(string name);

        /// <summary>
        /// The four ints are wrapped by name; {"x":0,"y":0,"w":1920,"h":1080} is one such body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool MoveWindow(int x, int y, int w, int h);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        string GetInfo(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool PlayVideo(string jsonData);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool StopVideo();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool PlayAudio(string jsonData);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool StopAudio();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetLocalPlayerPackageXml();
        
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetServerPlayerPackageXml();
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool UpdatePlayerPackage();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        bool Exit(string password);
        /// <summary>
        /// Bare makes the request body the PlayerSettings object itself, with no wrapper, and Bare
        /// permits only one body parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        bool TestConnection(PlayerSettings settings);
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        void SaveConfig(PlayerSettings settings);
        /// <summary>
        /// Returns the same PlayerSettings type that SaveConfig and TestConnection accept.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        PlayerSettings GetConfig();
    }
}
