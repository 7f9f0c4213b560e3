/*
 * Serves a local API to the page in the embedded Chromium browser, answering each intercepted
 * request in-process with a string body instead of a network response. GetResourceHandler forwards
 * to GetHandler, which takes the last path segment of the URL, lowercases it and passes it to
 * DoApiCall as the method name. DoApiCall parses the first POST body element as JSON into a
 * dynamic object. A single switch then maps the method name to a call on ValvavelAPI, WinPlayer,
 * PlayerUtils, GuardianHandler, PlayerConfiguration, ActivityManager or ScriptUtils, and returns
 * the result as text. Unknown names get a 404 and exceptions escaping a case get a 500, while the
 * media playback and url cases start their work on background tasks and answer at once.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.Handler;
using log4net;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.JObjects;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Utils;

namespace Valvavel.WinPlayer.Handlers
{
    /// <summary>
    /// The class holds no instance state, so one object can serve any number of requests. Every
    /// answer is built from the request alone.
    /// </summary>
    public class APIRequestHandler : ResourceRequestHandler
    {
        /// <summary>
        /// Shared by all instances; parse failures, failed API calls and the traces of the playback
        /// and url commands are written here.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(APIRequestHandler));

        /// <summary>
        /// CefSharp calls this for each request handled by this class. Returning a non-null handler
        /// makes the browser take the response from it rather than load the URL.
        /// </summary>
        protected override IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser,
            IBrowser browser,
            IFrame frame,
            IRequest request)
        {
            return GetHandler(chromiumWebBrowser, browser, frame, request);
        }

        private IResourceHandler GetHandler(IWebBrowser chromiumWebBrowser,
            IBrowser browser,
            IFrame frame,
            IRequest request)
        {
            var uri = new Uri(request.Url);
            // Only the text after the last slash counts, and it is lowercased, so '/api/GetConfig'
            // and '/other/getconfig' both become 'getconfig'. A path ending in '/' yields an empty
            // name, which falls to the 404 default.
            var method = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf("/") + 1).ToLower();
            return DoApiCall(method, request);
        }

        /// <summary>
        /// Returns a handler on every path: the case's result as a string body, a 404 for an
        /// unknown name, or a 500 when a case throws.
        /// </summary>
        private IResourceHandler DoApiCall(string method, IRequest request)
        {
            // Stays null when there is no POST body or the body fails to parse. A case that then
            // reads a member from it throws and ends in the 500 branch, unless the read sits
            // inside that case's own try or inside a task.
            dynamic dataObject = null;
            // Stays empty unless a body was read; it is echoed into the Info logs of the playback
            // and url cases.
            var postData = "";
            if (request.PostData != null)
            {
                try
                {
                    // Only the first post data element is read, decoded as UTF-8.
                    postData = request.PostData.Elements[0].GetBody("UTF-8");
                    // Without a type argument Json.NET returns a JToken, a JObject for an object
                    // body. dataObject.fileName therefore resolves to that property, or to null
                    // when it is absent. A string cast of null gives null, while casts to bool,
                    // int or long throw.
                    dataObject = JsonConvert.DeserializeObject(postData);
                }
                catch (Exception ex)
                {
                    // A malformed body is logged but does not stop the request. Dispatch still
                    // runs with dataObject null, so cases that take no arguments, such as
                    // getconfig, still succeed.
                    _log.Error("Failed to parse data from valvavel API with error ", ex);
                    try
                    {
                        // Logs the raw body for diagnosis. Re-reading it has its own try, so a
                        // failure here cannot prevent the dispatch below.
                        _log.Info(request.PostData.Elements[0].GetBody("UTF-8"));
                    }
                    catch
                    {
                        
                    }
                }
            }

            // Assigned by every case, by the default branch or by the outer catch, so a handler is
            // always returned.
            IResourceHandler handler = null;
            try
            {
                // In C# a variable declared in one case belongs to the whole switch block. That is
                // why later cases assign fileName without declaring it, and why the task variables
                // need distinct names (task, task2, t2 to t9).
                switch (method)
                {
                    case "cancelmediadownload":
                        // Boolean results pass through ToString().ToLower(), so the page receives
                        // 'true' or 'false' rather than .NET's 'True' or 'False'.
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.CancelMediaDownload().ToString().ToLower());
                        break;
                    case "deletemediafile":
                    // Both route names share one implementation and read the same fileName member.
                    case "deletefile":
                        var fileName = (string)dataObject.fileName;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.DeleteMediaFile(fileName).ToString().ToLower());
                        break;
                    case "comparefileandmediachecksum":
                        var fileToCompare = (string)dataObject.fileName;
                        var mediaCheckSum = (string)dataObject.mediaCheckSum;
                        // Here the boolean is turned into lowercase text directly instead of
                        // through ToString.
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.CompareFileAndMediaCheckSum(fileToCompare, mediaCheckSum) ? "true" : "false");
                        break;
                    case "exit":
                        var password = (string)dataObject.password;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.Exit(password).ToString().ToLower());
                        break;
                    case "getconfig":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetConfig());
                        break;
                    case "getstarturl":
                        // The start URL, node address and remoting url come from WinPlayer rather
                        // than ValvavelAPI.
                        handler = ResourceHandler.FromString(WinPlayer.Instance.GetStartUrl());
                        break;
                    case "getlocalplayerpackagexml":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetLocalPlayerPackageXml());
                        break;
                    case "getmediafilesize":
                        fileName = (string) dataObject.fileName;
                        // Size and status are sent as their ToString text, without lowercasing.
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetMediaFileSize(fileName).ToString());
                        break;
                    case "mediafilestatus":
                        fileName = (string) dataObject.fileName;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.MediaFileStatus(fileName).ToString());
                        break;
                    case "getmediaurl":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetMediaUrl());
                        break;
                    case "getmediafiles":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetMediaFilesString());
                        break;
                    case "getserverplayerpackagexml":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetServerPlayerPackageXml());
                        break;
                    case "getdefaultsettings":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetDefaultSettingsString());
                        break;
                    case "getsystemreport":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetSystemReportString());
                        break;
                    case "getversion":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.GetVersion());
                        break;
                    case "mediafileexists":
                        fileName = (string) dataObject.fileName;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.MediaFileExists(fileName).ToString().ToLower());
                        break;
                    case "movemediafile":
                        var source = (string) dataObject.source;
                        var destination = (string) dataObject.destination;
                        // size stays a string here, while startdownloadmediafile casts the same
                        // member to long.
                        var size = (string) dataObject.size;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.MoveMediaFile(source, destination, size).ToString().ToLower());
                        break;
                    case "readtextfromfile":
                        fileName = (string) dataObject.fileName;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.ReadTextFromFile(fileName));
                        break;
                    case "restart":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.Restart().ToString().ToLower());
                        break;
                    case "saveconfig":
                        var config = (string) dataObject.config;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.SaveConfig(config).ToString().ToLower());
                        break;
                    case "sendheartbeat":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.SendHeartbeat().ToString().ToLower());
                        break;
                    case "setdisplaystate":
                        // Cast of a JSON boolean; a missing or non-boolean state throws, and the
                        // caller gets a 500.
                        var state = (bool) dataObject.state;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.SetDisplayState(state).ToString().ToLower());
                        break;
                    case "monitoroff":
                        ValvavelAPI.Instance.SetMonitor(false);
                        // The monitor, sleep and screensaver commands read no result and answer
                        // 'true'. Only an exception changes the answer, to a 500.
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "monitoron":
                        ValvavelAPI.Instance.SetMonitor(true);
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "keepawake":
                        ValvavelAPI.Instance.KeepAwake();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "letsleep":
                        ValvavelAPI.Instance.LetSleep();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "disablescreensaver":
                        ValvavelAPI.Instance.DisableScreenSaver();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "enablescreensaver":
                        ValvavelAPI.Instance.EnableSecreensaver();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "movemouse":
                        try
                        {
                            int pixels = 10;
                            // When the pixels member is missing, ToString on null throws before
                            // MoveMouse runs. The empty catch swallows that and any MoveMouse
                            // error, so this case still answers 'true'.
                            int.TryParse(dataObject.pixels.ToString(), out pixels);
                            ValvavelAPI.Instance.MoveMouse(pixels);
                        }
                        catch
                        {

                        }
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "setscreenbackground":
                        var color = (string) dataObject.color;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.SetScreenBackground(color).ToString().ToLower());
                        break;
                    case "setvolume":
                        try
                        {
                            // A missing or non-numeric level makes the int cast throw. Unlike most
                            // cases, that failure is answered with 'false' instead of a 500.
                            var level = (int)dataObject.level;
                            handler = ResourceHandler.FromString(ValvavelAPI.Instance.SetVolume(level).ToString().ToLower());
                            break;
                        }
                        catch
                        {
                            handler = ResourceHandler.FromString("false");
                            break;
                        }
                    case "startdownloadmediafile":
                        var src = (string)dataObject.source;
                        var dest = (string)dataObject.destination;
                        // A size that cannot convert to long throws here, and the caller gets a
                        // 500.
                        var s = (long)dataObject.size;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.StartDownloadMediaFile(src, dest, s).ToString().ToLower());
                        break;                   
                    case "takescreenshot":
                        // The screenshot file name comes from the destination member, not from
                        // fileName.
                        var fname = (string) dataObject.destination;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.TakeScreenshot(fname).ToString().ToLower());
                        break;
                    case "testconnection":
                        // Reads its settings text from the config member, as saveconfig does.
                        var serverSettings = (string) dataObject.config;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.TestConnection(serverSettings).ToString().ToLower());
                        break;
                    case "updatesettings":
                        var jsonData = (string) dataObject.jsonData;
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.UpdateSettings(jsonData).ToString().ToLower());
                        break;
                    case "updateplayerpackage":
                        handler = ResourceHandler.FromString(ValvavelAPI.Instance.UpdatePlayerPackage().ToString().ToLower());
                        break;
                    case "writetexttofile":
                        try
                        {
                            // Any failure reading the members or writing the file answers 'false'.
                            // Otherwise the answer is 'true', since no result from WriteTextToFile
                            // is read.
                            fileName = (string) dataObject.fileName;
                            var text = (string) dataObject.text;
                            ValvavelAPI.Instance.WriteTextToFile(fileName, text);
                            handler = ResourceHandler.FromString("true");
                            break;
                        }
                        catch
                        {
                            handler = ResourceHandler.FromString("false");
                            break;
                        }
                    case "unpackwidget":
                        // unpackwidget takes the package name from the fileName member and answers
                        // with UnpackWidget's boolean as lowercase text.
                        var package = (string)dataObject.fileName;
                        if (ValvavelAPI.Instance.UnpackWidget(package))
                        {
                            handler = ResourceHandler.FromString("true");
                        }
                        else
                        {
                            handler = ResourceHandler.FromString("false");
                        }
                        break;
                    case "preparevlcvideo":
                        // The work runs on a separately started Task, so the browser request is
                        // answered without waiting. The lambda captures dataObject, and exceptions
                        // inside are swallowed and never reach the response.
                        var task = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.PrepareVideo(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        task.Start();
                        // The answer is CheckVlcPlayer's result as text. It is computed while
                        // PrepareVideo may still be running, so it does not report whether
                        // preparation succeeded.
                        handler = ResourceHandler.FromString(WinPlayer.Instance.CheckVlcPlayer().ToString());
                        break;
                    case "playvlcvideo":
                        // The raw body is logged before dispatch so each playback command can be
                        // traced.
                        _log.Info("Play VLC Video " + postData);
                        var task3 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.PlayVideo(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        task3.Start();
                        // true.ToString() sends 'True' with a capital T, unlike the lowercase
                        // answers of the synchronous cases. It only confirms that the task was
                        // started.
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "stopvlcvideo":
                        _log.Info("Stop VLC Video " + postData);
                        var t4 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.StopVideo(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        // Same pattern as playvlcvideo: the answer confirms only that the stop
                        // task was started.
                        t4.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "pausevlcvideo":
                        _log.Info("Pause/resume VLC Video " + postData);
                        // Pause and resume share this route; which one happens depends on
                        // PauseVideo and the body it receives.
                        var t5 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.PauseVideo(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        t5.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "stopvlclayer":
                        _log.Info("Stop VLC layer " + postData);
                        var t2 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.StopVideoLayer(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        // Like the other background cases, StopVideoLayer's outcome is not
                        // reflected in the answer.
                        t2.Start();
                        handler =
                            ResourceHandler.FromString(true.ToString());
                        break;
                    case "prepareurl":
                        // Unlike playurl and stopurl, prepareurl logs nothing before starting its
                        // task, and it answers 'True' as soon as the task is started.
                        var task2 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.PrepareUrl(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        task2.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "playurl":
                        _log.Info("Play Url " + postData);
                        var t6 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.PlayUrl(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        t6.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "stopurl":
                        _log.Info("Stop Url " + postData);
                        // StopUrl runs in the background with its errors swallowed, so the answer
                        // only confirms the task was started.
                        var t7 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.StopUrl(dataObject);
                            }
                            catch
                            {

                            }
                        });
                        t7.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "stopurllayer":
                        _log.Info("Stop Url layer " + postData);
                        // StopUrlLayer is handled like StopUrl: it runs on its own task, and the
                        // reply is sent at once.
                        var t8 = new Task(() =>
                        {
                            try
                            {
                                WinPlayer.Instance.StopUrlLayer(dataObject);
                            }
                            catch
                            {
                                
                            }
                        });
                        t8.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        break;
                    case "getnodeaddress":
                        _log.Debug("Get node address");
                        // The property's string is returned unchanged as the body.
                        handler = ResourceHandler.FromString(WinPlayer.Instance.NodeAddress);
                        break;
                    case "getremotingurl":
                        _log.Debug("Get remoting url");
                        handler = ResourceHandler.FromString(WinPlayer.Instance.RemotingUrl);
                        break;
                    case "starttaskmanager":
                        var tab = (string)dataObject.tab;
                        // The tab arrives as a string, and int.Parse throws on a missing or
                        // non-numeric value, which the outer catch turns into a 500.
                        PlayerUtils.StartTaskManager(int.Parse(tab));
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "stoptaskmanager":
                        PlayerUtils.StopTaskManager();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "restartcomputer":
                        GuardianHandler.Instance.RestartComputer();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "clearcache":
                        // The cache is not cleared now. The clearCacheAtStartup setting is set
                        // through PlayerConfiguration, and the boolean returned by that call
                        // decides the answer.
                        var result = PlayerConfiguration.Instance.UpdateSettings(settings =>
                        {
                            settings.Settings.clearCacheAtStartup = true;
                        }, true);
                        handler = ResourceHandler.FromString(result ? "true" : "false");
                        if (result)
                        {
                            _log.Info("Web cache will be cleared at next restart");
                        }
                        break;
                    case "cleantmp":
                        _log.Info("Stop Url " + postData);
                        var t9 = new Task(() =>
                        {
                            try
                            {
                                // CleanTmp runs on its own task, so 'True' is sent before any file
                                // has been removed.
                                WinPlayer.Instance.CleanTmp();
                            }
                            catch
                            {
                                
                            }
                        });
                        t9.Start();
                        handler = ResourceHandler.FromString(true.ToString());
                        _log.Info("tmp files will be deleted from media folder");
                        break;
                    case "runscript":
                        // name is read outside the inner try, so a null body reaches the outer
                        // catch and returns a 500 rather than 'false'.
                        var name = (string) dataObject.name;
                        try
                        {
                            _log.Info($"run script {name}");
                            var elevated = false;
                            // A missing elevated member makes ToString throw into the catch below.
                            // An unparsable value leaves elevated false, since TryParse sets its
                            // out value to false on failure, so the script runs unelevated.
                            if (!bool.TryParse(dataObject.elevated.ToString(), out elevated))
                            {
                                _log.Info("Failed to parse elevated flag. Will run script in user mode");
                            }
                            
                            ScriptUtils.RunScript(name, elevated, _log);
                            handler = ResourceHandler.FromString("true");
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any error from reading the flag or running the script answers
                            // 'false'.
                            _log.Warn("Failed to move window with error", ex);
                            handler = ResourceHandler.FromString("false");
                            break;
                        }
                    case "startteamviewer":
                        // startteamviewer and stopteamviewer only log and answer 'false'; they do
                        // no other work.
                        _log.Info("Not implemented");
                        handler = ResourceHandler.FromString("false");
                        break;
                    case "stopteamviewer":
                        _log.Info("Not implemented");
                        handler = ResourceHandler.FromString("false");
                        break;
                    case "subscribetriggerinactivity":
                        var triggerName = (string) dataObject.triggerName;
                        var timeout = -1;
                        // timeout starts at -1, but TryParse overwrites it. On success the trigger
                        // is registered with the parsed value, so '30' registers 30. A missing
                        // timeout member throws on ToString and gives a 500.
                        if (int.TryParse(dataObject.timeout.ToString(), out timeout))
                        {
                            ActivityManager.Instance.RegisterTrigger(triggerName, timeout);
                            handler = ResourceHandler.FromString("true");

                        }
                        else
                        {
                            _log.Info($"Failed to parse timeout for inactivity trigger {triggerName}");
                            handler = ResourceHandler.FromString("false");
                        }
                        break;
                    case "resetinactivity":
                        // resetinactivity and clearinactivitytriggers take no body and answer
                        // 'true' unless the call throws.
                        ActivityManager.Instance.ResetTimer();
                        handler = ResourceHandler.FromString("true");
                        break;
                    case "clearinactivitytriggers":
                        ActivityManager.Instance.ClearTriggers();
                        handler = ResourceHandler.FromString("true");
                        break;

                    default:
                        // Unknown names, including an empty one, get a 404 whose message carries
                        // the full request URL.
                        handler = ResourceHandler.ForErrorMessage("File Not Found - " + request.Url, HttpStatusCode.NotFound);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches failures thrown by any case, mostly dynamic member reads or casts on a
                // null or incomplete body. It logs the method name and returns a generic 500 with
                // no details.
                _log.Error($"Failed to exceute API call {method}", ex);
                handler = ResourceHandler.ForErrorMessage("Failed to execute api call", HttpStatusCode.InternalServerError);
            }

            return handler;
        }
    }
}
