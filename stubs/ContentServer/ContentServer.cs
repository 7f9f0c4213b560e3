/*
 * Stand-in for the content server (not in this tree) on 127.0.0.1, for the requests the server
 * client (Valvavel.Utils.Client) makes: the password-grant token (POST /auth/connect/token), and
 * for each entity set named on its command line a list (GET /api/<set>, {"value":[...]}), get
 * (GET /api/<set>(<id>)), create (POST /api/<set>), update (PUT /api/<set>(<id>), the sent
 * properties replace the kept ones) and delete (DELETE /api/<set>(<id>)). Entities are kept in
 * memory; /api needs a token it issued as Bearer. No realtime hub.
 * Usage: ContentServer.exe <port> <username> <password> <set>...
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    public class ContentServer
    {
        private static readonly Regex EntityPath = new Regex(@"^/api/(\w+)(?:\((\d+)\))?$");

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _username;
        private readonly string _password;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, SortedDictionary<int, JObject>> _sets = new Dictionary<string, SortedDictionary<int, JObject>>();
        private int _lastId;

        public ContentServer(int port, string username, string password, params string[] sets)
        {
            _username = username;
            _password = password;
            foreach (string set in sets)
                _sets[set] = new SortedDictionary<int, JObject>();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Content server" }.Start();
        }

        public static void Main(string[] args)
        {
            new ContentServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine("Content server on http://127.0.0.1:" + args[0] + "/ serving " + string.Join(", ", args.Skip(3)) + ", Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                // Each request on a thread of its own, so a connection the client keeps open holds up no other.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            int status;
            JToken result = null;
            try
            {
                lock (_sets)
                {
                    status = Handle(request, Uri.UnescapeDataString(request.Url.AbsolutePath), body, out result);
                }
            }
            catch (JsonException e)
            {
                status = 400;
                result = new JObject { ["error"] = e.Message };
            }
            Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " " + status);
            byte[] bytes = result == null ? new byte[0] : Encoding.UTF8.GetBytes(result.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Handle(HttpListenerRequest request, string path, string body, out JToken result)
        {
            result = null;
            if (path == "/auth/connect/token" && request.HttpMethod == "POST")
            {
                NameValueCollection form = System.Web.HttpUtility.ParseQueryString(body);
                if (form["grant_type"] != "password" || form["username"] != _username || form["password"] != _password)
                {
                    result = new JObject { ["error"] = "invalid_grant" };
                    return 400;
                }
                string token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                result = new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 86400 };
                return 200;
            }

            Match match = EntityPath.Match(path);
            if (!match.Success || !_sets.TryGetValue(match.Groups[1].Value, out SortedDictionary<int, JObject> set))
                return 404;
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
                return 401;

            bool hasId = match.Groups[2].Success;
            int id = hasId ? int.Parse(match.Groups[2].Value) : 0;

            switch (request.HttpMethod)
            {
                case "GET" when !hasId:
                    result = new JObject { ["value"] = new JArray(set.Values) };
                    return 200;
                case "POST" when !hasId:
                    JObject created = JObject.Parse(body);
                    created["Id"] = id = ++_lastId;
                    set[id] = created;
                    result = created;
                    return 201;
                case "GET":
                    if (!set.TryGetValue(id, out JObject found))
                        return 404;
                    result = found;
                    return 200;
                case "PUT":
                    if (!set.ContainsKey(id))
                        return 404;
                    set[id].Merge(JObject.Parse(body), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    set[id]["Id"] = id;
                    return 204;
                case "DELETE":
                    return set.Remove(id) ? 204 : 404;
                default:
                    return 405;
            }
        }
    }
}
