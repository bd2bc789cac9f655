// Stand-in for the Teldelix web API (its PHP server can't be had here): serves api/<name>.php and the image files, data kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServer
{
    public class TeldelixWebServer : IDisposable
    {
        private class Call
        {
            public JObject request;
            public JObject reply = new JObject();
            public JObject user;
        }

        private class ApiException : Exception
        {
            public readonly int code;

            public ApiException(int code, string message) : base(message)
            {
                this.code = code;
            }
        }

        private static readonly string[] ErrorTexts = { "Parse error", "", "Incorrect username, password or session",
            "Organization data needs conversion", "App version outdated", "Account locked" };
        private static readonly string[] EntityFields = { "status", "tail", "owner", "rate", "chargeForBuffer", "notes", "isLocked",
            "sortLayer", "modelID", "inFleet", "typeID", "description", "includeInRevenue", "includeInEfficiency", "dimensions" };
        private static readonly string[] FeatureCounts = { "truTowCount", "cadCount", "helpCount", "timelineCount" };

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, Func<Call, int>> m_Handlers;
        private readonly Dictionary<string, JObject> m_Sessions = new Dictionary<string, JObject>();
        private readonly string m_FilesFolder = Path.Combine(AppContext.BaseDirectory, "files");
        private HttpListener m_Listener;

        public JObject data { get; private set; }
        public int port { get; private set; }
        public string url => $"http://localhost:{port}/";

        public TeldelixWebServer(string dataPath = null)
        {
            string text = File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            text = Regex.Replace(text, "\"today([+-]\\d+)?", match => "\"" + DateTime.Today
                .AddDays(match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0).ToString("yyyy-MM-dd"));
            data = Parse(text);
            foreach (JObject user in data["users"])
            {
                user["preferences"] ??= data["defaultPreferences"].DeepClone();
            }

            m_Handlers = new Dictionary<string, Func<Call, int>>
            {
                ["login"] = Login,
                ["getAppData"] = GetAppData,
                ["convertData"] = ConvertData,
                ["getSupervisorOrgIDs"] = GetSupervisorOrgIDs,
                ["getProfile"] = GetProfile,
                ["logout"] = Logout,
                ["updatePreferences"] = UpdatePreferences,
                ["updateAircraft"] = call => UpdateEntities(call, "aircraft"),
                ["updateObstacle"] = call => UpdateEntities(call, "obstacles"),
                ["updateFacility"] = UpdateFacility,
                ["setMessageRead"] = SetMessageRead,
                ["updateAnalytics"] = UpdateAnalytics,
            };
        }

        public JObject GetUser(string name)
        {
            return data["users"].Children<JObject>().FirstOrDefault(user => string.Equals((string)user["name"], name, StringComparison.OrdinalIgnoreCase));
        }

        public JObject GetOrganisation(uint id)
        {
            return FindByID(data["organisations"], id);
        }

        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.port = port;
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(url);
            m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            m_Listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            m_Listener?.Close();
            m_Listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Listen()
        {
            HttpListener listener = m_Listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                Match api = Regex.Match(path, @"^api/(\w+)\.php$");
                byte[] body = null;
                if (api.Success && m_Handlers.ContainsKey(api.Groups[1].Value))
                {
                    string requestText = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(HandleApi(api.Groups[1].Value, requestText));
                    response.ContentType = "application/json";
                }
                else
                {
                    string file = Path.GetFullPath(Path.Combine(m_FilesFolder, path.StartsWith("files/") ? path.Substring(6) : "-"));
                    if (file.StartsWith(m_FilesFolder + Path.DirectorySeparatorChar) && File.Exists(file))
                    {
                        body = File.ReadAllBytes(file);
                        response.ContentType = "image/png";
                    }
                    response.StatusCode = body == null ? 404 : 200;
                    Console.WriteLine($"{path} -> {response.StatusCode}");
                    body ??= Encoding.UTF8.GetBytes("Not found");
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception exception)
            {
                Console.WriteLine($"{context.Request.Url.AbsolutePath} -> 500 {exception.Message}");
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private string HandleApi(string name, string requestText)
        {
            Call call = new Call();
            int code;
            string text = null;
            lock (m_Lock)
            {
                try
                {
                    call.request = requestText.Trim().Length == 0 ? new JObject() : Parse(requestText);
                    bool open = name == "login" || name == "getAppData";
                    call.user = open ? null : FindSession(call.request);
                    code = open || call.user != null ? m_Handlers[name](call) : 2;
                }
                catch (ApiException exception)
                {
                    code = exception.code;
                    text = exception.Message;
                }
                catch (JsonException exception)
                {
                    code = 6;
                    text = "Malformed request: " + exception.Message;
                }
                call.reply["error"] = new JObject { ["err_numb"] = code, ["err_desc"] = text ?? ErrorTexts[code] };
                string caller = (string)call.user?["name"] ?? (string)call.request?["userName"] ?? "-";
                Console.WriteLine($"{name}.php {caller} -> {code}");
                return call.reply.ToString(Formatting.None);
            }
        }

        private int Login(Call call)
        {
            string appVersion = (string)call.request["appVersion"];
            if (!string.IsNullOrEmpty(appVersion) && CompareVersions(appVersion, (string)data["minAppVersion"]) < 0)
            {
                return 4;
            }

            string userName = (string)call.request["userName"];
            JObject user;
            if (!string.IsNullOrEmpty(userName))
            {
                user = GetUser(userName);
                if (user == null || (string)user["password"] != (string)call.request["password"])
                {
                    return 2;
                }
            }
            else
            {
                user = FindSession(call.request);
                if (user == null)
                {
                    return 2;
                }
                m_Sessions.Remove((string)call.request["sessionToken"]);
            }
            call.user = user;
            if ((bool?)user["locked"] == true)
            {
                return 5;
            }
            if (!string.IsNullOrEmpty((string)user["disabledMessage"]))
            {
                throw new ApiException(6, (string)user["disabledMessage"]);
            }

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            m_Sessions[token] = user;
            foreach (string key in new[] { "id", "orgID", "owner", "stufe", "tabAccess", "writeAccess", "aliases" })
            {
                call.reply[key] = user[key];
            }
            call.reply["sessionToken"] = token;
            call.reply["messages"] = new JArray(user["messages"].Where(message => (bool?)message["read"] != true).Select(message =>
            {
                JObject copy = (JObject)message.DeepClone();
                copy.Remove("read");
                return copy;
            }));
            JObject organisation = GetOrganisation((uint)user["orgID"]);
            return organisation != null && (bool)organisation["needsConversion"] ? 3 : 1;
        }

        private int GetAppData(Call call)
        {
            call.reply.Merge(data["catalogue"]);
            return 1;
        }

        private int ConvertData(Call call)
        {
            RequireOrganisation(call)["needsConversion"] = false;
            return 1;
        }

        private int GetSupervisorOrgIDs(Call call)
        {
            call.reply["orgs"] = new JArray((call.user["orgs"] ?? new JArray()).Select(id =>
                new JObject { ["id"] = id, ["name"] = GetOrganisation((uint)id)["name"] }));
            return 1;
        }

        private int GetProfile(Call call)
        {
            JObject organisation = CallerOrganisation(call);
            foreach (string key in new[] { "aircraft", "obstacles", "facilities", "towRecords", "aircraftEventRecords" })
            {
                call.reply[key] = organisation?[key] ?? new JArray();
            }
            call.reply["preferences"] = call.user["preferences"];
            return 1;
        }

        private int Logout(Call call)
        {
            m_Sessions.Remove((string)call.request["sessionToken"]);
            return 1;
        }

        private int UpdatePreferences(Call call)
        {
            if (call.request["preferences"] is JObject preferences)
            {
                ((JObject)call.user["preferences"]).Merge(preferences, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            }
            return 1;
        }

        private int UpdateFacility(Call call)
        {
            JObject organisation = RequireOrganisation(call);
            foreach (JObject sent in Items(call.request["facilities"]))
            {
                JObject facility = FindByID(organisation["facilities"], (uint?)sent["id"] ?? 0)
                    ?? throw new ApiException(6, $"Unknown facility {sent["id"]}");
                foreach (string key in new[] { "notes", "isLocked", "rate" })
                {
                    if (sent[key] != null)
                    {
                        facility[key] = sent[key];
                    }
                }
            }
            return 1;
        }

        private int UpdateEntities(Call call, string key)
        {
            JObject organisation = RequireOrganisation(call);
            JArray stored = (JArray)organisation[key];
            foreach (JObject sent in Items(call.request[key]))
            {
                uint id = (uint?)sent["id"] ?? 0;
                JObject entity = FindByID(stored, id);
                if (entity == null)
                {
                    entity = new JObject { ["id"] = id != 0 ? id : NextID(stored), ["snapshots"] = new JArray() };
                    stored.Add(entity);
                }
                foreach (string field in EntityFields.Where(field => sent[field] != null))
                {
                    entity[field] = sent[field];
                }
                MergeSnapshots((JArray)entity["snapshots"], Items(sent["snapshots"]));
            }

            if (key == "aircraft")
            {
                JArray records = (JArray)organisation["aircraftEventRecords"];
                foreach (JObject record in Items(call.request["eventRecords"]))
                {
                    JObject facility = FindByID(organisation["facilities"], (uint?)record["facilityID"] ?? 0);
                    records.Add(new JObject
                    {
                        ["id"] = NextID(records),
                        ["aircraftTail"] = FindByID(stored, (uint?)record["entityID"] ?? 0)?["tail"] ?? "",
                        ["actionDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                        ["actionType"] = record["actionType"],
                        ["facilityName"] = facility == null ? "" : $"{facility["nameA"]} {facility["nameB"]}",
                        ["userName"] = call.request["alias"] ?? "",
                    });
                }
            }
            return 1;
        }

        private int SetMessageRead(Call call)
        {
            JObject message = FindByID(call.user["messages"], (uint?)call.request["messageID"] ?? 0)
                ?? throw new ApiException(6, $"Unknown message {call.request["messageID"]}");
            message["read"] = true;
            return 1;
        }

        private int UpdateAnalytics(Call call)
        {
            JObject totals = (JObject)RequireOrganisation(call)["analytics"];
            JObject movements = (JObject)totals["movements"];
            foreach (JObject movement in Items(call.request["movements"]))
            {
                string facilityID = (string)movement["facilityID"];
                movements[facilityID] = ((int?)movements[facilityID] ?? 0) + ((int?)movement["movementCount"] ?? 0);
            }
            foreach (JObject usage in Items(call.request["featureUsages"]))
            {
                foreach (string count in FeatureCounts)
                {
                    totals[count] = ((int?)totals[count] ?? 0) + ((int?)usage[count] ?? 0);
                }
            }
            return 1;
        }

        private JObject FindSession(JObject request)
        {
            string token = (string)request["sessionToken"] ?? "";
            return m_Sessions.TryGetValue(token, out JObject user) && (uint)user["id"] == ((uint?)request["userID"] ?? 0) ? user : null;
        }

        private JObject CallerOrganisation(Call call)
        {
            uint orgID = (uint)call.user["orgID"];
            if (orgID != 0)
            {
                return GetOrganisation(orgID);
            }
            orgID = (uint?)call.request["orgID"] ?? 0;
            if (orgID != 0 && !Items(call.user["orgs"]).Any(id => (uint)id == orgID))
            {
                throw new ApiException(6, $"Organization {orgID} is not supervised by this account");
            }
            return GetOrganisation(orgID);
        }

        private JObject RequireOrganisation(Call call)
        {
            return CallerOrganisation(call) ?? throw new ApiException(6, "No organization selected");
        }

        private static void MergeSnapshots(JArray stored, IEnumerable<JToken> sent)
        {
            foreach (JObject snapshot in sent)
            {
                DateTime.TryParse((string)snapshot["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
                string key = date.ToString("yyyy-MM-dd HH:mm");
                stored.Where(old => (string)old["date"] == key).ToList().ForEach(old => old.Remove());
                if ((bool?)snapshot["deleted"] != true)
                {
                    JObject copy = (JObject)snapshot.DeepClone();
                    copy.Remove("deleted");
                    copy["date"] = key;
                    stored.Add(copy);
                }
            }
            List<JToken> sorted = stored.OrderBy(snapshot => (string)snapshot["date"], StringComparer.Ordinal).ToList();
            stored.Clear();
            sorted.ForEach(stored.Add);
        }

        private static IEnumerable<JToken> Items(JToken array)
        {
            return array as JArray ?? new JArray();
        }

        private static JObject FindByID(JToken array, uint id)
        {
            return Items(array).OfType<JObject>().FirstOrDefault(item => (uint?)item["id"] == id);
        }

        private static uint NextID(JArray array)
        {
            return array.Select(item => (uint?)item["id"] ?? 0).DefaultIfEmpty(0u).Max() + 1;
        }

        private static int CompareVersions(string version, string other)
        {
            int[] left = VersionParts(version), right = VersionParts(other);
            for (int index = 0; index < Math.Max(left.Length, right.Length); index++)
            {
                int difference = (index < left.Length ? left[index] : 0).CompareTo(index < right.Length ? right[index] : 0);
                if (difference != 0)
                {
                    return difference;
                }
            }
            return 0;
        }

        private static int[] VersionParts(string version)
        {
            return version.Split('.').Select(part => int.TryParse(new string(part.TakeWhile(char.IsDigit).ToArray()), out int number) ? number : 0).ToArray();
        }

        private static JObject Parse(string text)
        {
            return JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
