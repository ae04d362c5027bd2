// Stand-in for the backend web API and the update server, not a rebuilt service: a small
// HttpListener server on 127.0.0.1 for the tests. It serves each call as the clients compose it:
// the verb, and the route and parameter names built with StringTable.Resolve from the same ids the
// clients use (so the same opaque tokens), with the payloads as JSON under the property names of
// the client's types. It keeps in memory what it is sent and is later asked for, and answers from
// it. A scan is known by its text as the client writes it (person, a space, capture time). It
// answers JSON whatever the Accept header says; raw data and drawings go out as the media type the
// route serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class BackendServer : IDisposable
{
    /// <summary>
    /// The header ApiClientFactory sends the installation id in.
    /// </summary>
    private const string InstallationIdHeader = "Installation-Id";

    private const string SettingsService = "Authentication-Management-Service";

    private static readonly StringComparer NoCase = StringComparer.OrdinalIgnoreCase;

    private readonly object sync = new object();

    private readonly HttpListener listener = new HttpListener();

    private readonly Thread loop;

    private readonly Dictionary<string, Func<Call, Reply>> routes = new Dictionary<string, Func<Call, Reply>>();

    /// <summary>
    /// The routes a caller may use before anyone has signed in.
    /// </summary>
    private readonly HashSet<string> openRoutes = new HashSet<string>();

    private readonly Dictionary<string, User> users = new Dictionary<string, User>(NoCase);

    private readonly Dictionary<string, string> orgUnits = new Dictionary<string, string>(NoCase);

    private readonly List<Scan> scans = new List<Scan>();

    private readonly Dictionary<string, Setting> settings = new Dictionary<string, Setting>(NoCase);

    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

    private readonly List<JObject> clientErrors = new List<JObject>();

    private readonly List<JObject> emails = new List<JObject>();

    private readonly List<Request> requests = new List<Request>();

    private long installationCount;

    public BackendServer(int port)
    {
        BaseAddress = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/";
        MapRoutes();
        listener.Prefixes.Add(BaseAddress);
        listener.Start();
        loop = new Thread(Listen) { IsBackground = true };
        loop.Start();
    }

    public string BaseAddress { get; }

    /// <summary>
    /// When set, every request is answered with this status and nothing else.
    /// </summary>
    public int? FailWithStatus { get; set; }

    public IReadOnlyList<JObject> ClientErrors => Snapshot(clientErrors);

    public IReadOnlyList<JObject> Emails => Snapshot(emails);

    public IReadOnlyList<Request> Requests => Snapshot(requests);

    /// <summary>
    /// The custom surveys received for the scan.
    /// </summary>
    public IReadOnlyList<JObject> SurveysOf(string scan)
    {
        lock (sync)
        {
            return FindScan(scan)?.Surveys.ToList() ?? new List<JObject>();
        }
    }

    public void AddOrgUnit(string code, string displayName)
    {
        lock (sync)
        {
            orgUnits[code] = displayName;
        }
    }

    /// <summary>
    /// A user account: it may use and see the scans of its home unit and of the further units.
    /// </summary>
    public void AddUser(string login, string displayName, string homeOrgUnit, params string[] furtherOrgUnits)
    {
        lock (sync)
        {
            users[login] = new User
            {
                Login = login,
                DisplayName = displayName,
                Home = homeOrgUnit,
                OrgUnits = new[] { homeOrgUnit }.Concat(furtherOrgUnits).ToList()
            };
        }
    }

    /// <summary>
    /// From now on every call made as the user is refused as unauthorized.
    /// </summary>
    public void EndAccess(string login)
    {
        lock (sync)
        {
            users[login].AccessEnded = true;
        }
    }

    public void PutSetting(string orgUnit, string settingCode, string canonicalValue, bool canBeOverridden)
    {
        lock (sync)
        {
            Setting setting = GetSetting(orgUnit, settingCode);
            setting.Value = canonicalValue;
            setting.CanBeOverridden = canBeOverridden;
        }
    }

    /// <summary>
    /// A file the update server hands out on GET of the path (relative to BaseAddress).
    /// </summary>
    public void PutFile(string path, byte[] content)
    {
        lock (sync)
        {
            files[path] = content;
        }
    }

    public void Dispose()
    {
        listener.Close();
        loop.Join();
    }

    private void MapRoutes()
    {
        string scanApi = StringTable.Resolve(1922798905);
        string uploader = StringTable.Resolve(1922800068);
        string userService = StringTable.Resolve(1922797826);
        string installation = StringTable.Resolve(1922797649);

        Map("GET", scanApi, StringTable.Resolve(1922798395), ListScans);
        Map("GET", scanApi, StringTable.Resolve(1922798184), FetchRawData);
        Map("GET", scanApi, StringTable.Resolve(1922798422), GetSurveys);
        Map("POST", scanApi, StringTable.Resolve(1922797735), UploadDrawing);
        Map("GET", scanApi, StringTable.Resolve(1922798530), DownloadDrawing);
        Map("POST", scanApi, StringTable.Resolve(1922798217), SendReportByEmail);
        Map("GET", scanApi, StringTable.Resolve(1922798472), GetNote);
        Map("GET", scanApi, StringTable.Resolve(1922798875), GetAccessibility);
        Map("POST", scanApi, StringTable.Resolve(1922799034), ArchiveScans);
        Map("POST", scanApi, StringTable.Resolve(1922799072), RenamePerson);
        Map("POST", scanApi, StringTable.Resolve(1922798597), MoveScans);
        Map("GET", scanApi, StringTable.Resolve(1922798782), GetStatus);
        Map("GET", scanApi, StringTable.Resolve(1922798812), ResolveOrgUnit);

        Map("POST", uploader, StringTable.Resolve(1922799554), UploadScanData);
        Map("POST", uploader, StringTable.Resolve(1922800045), UploadRawData);
        Map("POST", uploader, StringTable.Resolve(1922799347), AcceptForVisibleScan);
        Map("GET", uploader, StringTable.Resolve(1922799360), AcceptForVisibleScan);
        Map("POST", uploader, StringTable.Resolve(1922799197), SubmitSurvey);
        Map("GET", uploader, StringTable.Resolve(1922799654), HasPersonScans);
        Map("POST", uploader, StringTable.Resolve(1922799714), Notify);

        Map("GET", userService, StringTable.Resolve(1922797928), CheckSession);
        Map("GET", userService, StringTable.Resolve(1922804964), GetCurrentUser);
        Map("GET", userService, StringTable.Resolve(1922798000), HasRight);

        Map("POST", installation, StringTable.Resolve(1922797746), RegisterInstallation);
        Map("POST", installation, StringTable.Resolve(1922798053), ReportClientError);
        openRoutes.Add("POST " + installation + StringTable.Resolve(1922800526) + StringTable.Resolve(1922797746));
        openRoutes.Add("POST " + installation + StringTable.Resolve(1922800526) + StringTable.Resolve(1922798053));

        Map("GET", SettingsService, "GetSettings", GetSettings);
        Map("GET", SettingsService, "GetSettingValueBinary", DownloadSetting);
        Map("POST", SettingsService, "AuthMgmt_SetSettingsValueBinary", UploadSetting);
    }

    private void Map(string verb, string service, string resource, Func<Call, Reply> handler)
    {
        routes[verb + " " + service + StringTable.Resolve(1922800526) + resource] = handler;
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        Reply reply;
        try
        {
            reply = Answer(context.Request);
        }
        catch (Exception exception)
        {
            reply = new Reply(500, "text/plain", Encoding.UTF8.GetBytes(exception.ToString()));
        }

        try
        {
            context.Response.StatusCode = reply.Status;
            if (reply.ContentType != null)
            {
                context.Response.ContentType = reply.ContentType;
            }

            if (reply.Body != null)
            {
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }

            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }

    private Reply Answer(HttpListenerRequest request)
    {
        if (FailWithStatus.HasValue)
        {
            return new Reply(FailWithStatus.Value, null, null);
        }

        string path = request.RawUrl.TrimStart('/');
        lock (sync)
        {
            if (request.HttpMethod == "GET" && files.TryGetValue(path, out byte[] file))
            {
                return new Reply(200, "application/octet-stream", file);
            }
        }

        string separator = StringTable.Resolve(1922800518);
        string route = path;
        string query = string.Empty;
        int at = path.IndexOf(separator, StringComparison.Ordinal);
        if (at >= 0)
        {
            route = path.Substring(0, at);
            query = path.Substring(at + separator.Length);
        }

        string key = request.HttpMethod + " " + route;
        if (!routes.TryGetValue(key, out Func<Call, Reply> handler))
        {
            return new Reply(404, null, null);
        }

        var call = new Call { Query = ParseQuery(query), ContentType = request.ContentType };
        using (var body = new MemoryStream())
        {
            request.InputStream.CopyTo(body);
            call.Body = body.ToArray();
        }

        lock (sync)
        {
            call.User = FindUser(request.Headers["Authorization"]);
            requests.Add(new Request(request.Headers[InstallationIdHeader], request.UserAgent));
            if (!openRoutes.Contains(key) && (call.User == null || call.User.AccessEnded))
            {
                return new Reply(401, null, null);
            }

            return handler(call);
        }
    }

    private static Dictionary<string, string> ParseQuery(string query)
    {
        var result = new Dictionary<string, string>();
        foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split(new[] { '=' }, 2);
            result[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : null;
        }

        return result;
    }

    private static string Decode(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    /// <summary>
    /// The subject of the bearer token names the user.
    /// </summary>
    private User FindUser(string authorization)
    {
        const string Bearer = "Bearer ";
        if (authorization == null || !authorization.StartsWith(Bearer, StringComparison.Ordinal))
        {
            return null;
        }

        string login = new JwtSecurityToken(authorization.Substring(Bearer.Length)).Subject;
        return login != null && users.TryGetValue(login, out User user) ? user : null;
    }

    private Reply ListScans(Call call)
    {
        string person = call.Get(1922798361);
        var list = new JArray(VisibleScans(call.User)
            .Where(scan => NoCase.Equals(scan.Person, person))
            .Select(scan => new JObject { ["ScanIdentity"] = scan.Key, ["OwnerOrgUnit"] = scan.OrgUnit }));
        return Json(list);
    }

    private Reply FetchRawData(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan?.RawData == null)
        {
            return new Reply(404, null, null);
        }

        return new Reply(200, StringTable.Resolve(1922798157), scan.RawData);
    }

    private Reply GetSurveys(Call call)
    {
        Scan scan = FindVisible(call);
        return scan == null ? new Reply(404, null, null) : Json(new JArray(scan.Surveys));
    }

    /// <summary>
    /// A post without a body clears the drawing.
    /// </summary>
    private Reply UploadDrawing(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan != null)
        {
            scan.Drawing = call.Body.Length == 0 ? null : call.Body;
        }

        return Json(scan != null);
    }

    private Reply DownloadDrawing(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan?.Drawing == null)
        {
            return new Reply(404, null, null);
        }

        return new Reply(200, StringTable.Resolve(1922795797), scan.Drawing);
    }

    private Reply SendReportByEmail(Call call)
    {
        JObject email = call.ReadJson();
        bool known = FindVisible(call.User, (string)email["ScanIdentity"]) != null;
        if (known)
        {
            emails.Add(email);
        }

        return Json(known);
    }

    /// <summary>
    /// No call the clients make gives a scan a note, so there is none to send.
    /// </summary>
    private Reply GetNote(Call call)
    {
        return new Reply(404, null, null);
    }

    /// <summary>
    /// Counts the scans of the scan's person that the user may and may not see.
    /// </summary>
    private Reply GetAccessibility(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan == null)
        {
            return new Reply(404, null, null);
        }

        List<Scan> ofPerson = scans.Where(other => other.State == ScanState.Current && NoCase.Equals(other.Person, scan.Person)).ToList();
        int accessible = ofPerson.Count(other => call.User.OrgUnits.Contains(other.OrgUnit, NoCase));
        return Json(new JObject { ["AccessibleScanCount"] = accessible, ["InaccessibleScanCount"] = ofPerson.Count - accessible });
    }

    private Reply ArchiveScans(Call call)
    {
        List<Scan> affected = Affected(call);
        foreach (Scan scan in affected)
        {
            scan.State = ScanState.Deleted;
        }

        return Json(affected.Count != 0);
    }

    /// <summary>
    /// The renamed scans stay known under their old text as renamed, and live on under the new
    /// person.
    /// </summary>
    private Reply RenamePerson(Call call)
    {
        string person = call.Get(1922799048);
        List<Scan> affected = Affected(call);
        foreach (Scan scan in affected)
        {
            scan.State = ScanState.Renamed;
            Scan renamed = scan.CopyAs(person + scan.Key.Substring(scan.Person.Length));
            scans.RemoveAll(other => other.Key == renamed.Key);
            scans.Add(renamed);
        }

        return Json(affected.Count != 0);
    }

    private Reply MoveScans(Call call)
    {
        string orgUnit = call.Get(1922798705);
        List<Scan> affected = Affected(call);
        foreach (Scan scan in affected)
        {
            scan.OrgUnit = orgUnit;
        }

        return Json(affected.Count != 0);
    }

    private Reply GetStatus(Call call)
    {
        Scan scan = FindScan(call.Get(1922797701));
        string status;
        if (scan != null && scan.State != ScanState.Current)
        {
            status = scan.State.ToString();
        }
        else if (scan == null || !call.User.OrgUnits.Contains(scan.OrgUnit, NoCase))
        {
            status = "Unknown";
        }
        else if (!NoCase.Equals(scan.OrgUnit, call.Get(1922798751)))
        {
            status = "Moved";
        }
        else
        {
            status = scan.RawData == null ? "NoRawData" : "Ok";
        }

        return Json(status);
    }

    /// <summary>
    /// The one unit whose code or name is the text; null when several match, "$unknown" when none.
    /// </summary>
    private Reply ResolveOrgUnit(Call call)
    {
        string text = call.Get(1922798789);
        List<string> matches = orgUnits.Where(unit => NoCase.Equals(unit.Key, text) || NoCase.Equals(unit.Value, text)).Select(unit => unit.Key).ToList();
        if (matches.Count == 1)
        {
            return Json(matches[0]);
        }

        return Json(matches.Count == 0 ? "$unknown" : null);
    }

    private Reply UploadScanData(Call call)
    {
        JObject data = call.ReadJson();
        string key = (string)data["ScanIdentity"];
        string orgUnit = (string)data["OwnerOrgUnit"];
        if (key == null || !call.User.OrgUnits.Contains(orgUnit, NoCase))
        {
            return Json(false);
        }

        scans.RemoveAll(scan => scan.Key == key);
        scans.Add(new Scan(key, orgUnit));
        return Json(true);
    }

    private Reply UploadRawData(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan != null)
        {
            scan.RawData = call.Body;
        }

        return Json(scan != null);
    }

    /// <summary>
    /// Answers whether the call's scan is one the user sees. The report files and report requests
    /// this answers are not kept: nothing reads them back.
    /// </summary>
    private Reply AcceptForVisibleScan(Call call)
    {
        return Json(FindVisible(call) != null);
    }

    private Reply SubmitSurvey(Call call)
    {
        JObject survey = call.ReadJson();
        Scan scan = FindVisible(call.User, (string)survey["ScanIdentity"]);
        scan?.Surveys.Add(survey);
        return Json(scan != null);
    }

    private Reply HasPersonScans(Call call)
    {
        string person = call.Get(1922798361);
        return Json(VisibleScans(call.User).Any(scan => NoCase.Equals(scan.Person, person)));
    }

    /// <summary>
    /// Answers whether the notification's user is known; the notification is not kept, as nothing
    /// reads it back.
    /// </summary>
    private Reply Notify(Call call)
    {
        JObject notification = call.ReadJson();
        return Json(users.ContainsKey((string)notification["UserLogin"] ?? string.Empty));
    }

    /// <summary>
    /// The date of the last interactive sign-in, in the format the client writes it, is a valid
    /// session: nothing here ends one (a user whose access ended is refused before any route).
    /// </summary>
    private Reply CheckSession(Call call)
    {
        if (!DateTime.TryParseExact(call.Get(1922797897), StringTable.Resolve(1922800638), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _))
        {
            return new Reply(400, null, null);
        }

        return Json(true);
    }

    private Reply GetCurrentUser(Call call)
    {
        User user = call.User;
        JArray units = new JArray(user.OrgUnits.Select(OrgUnitInfo));
        return Json(new JObject
        {
            ["Login"] = user.Login,
            ["DisplayName"] = user.DisplayName,
            ["BelongsToOrgUnit"] = OrgUnitInfo(user.Home),
            ["UsableOrgUnits"] = units,
            ["AccessibleOrgUnits"] = units.DeepClone()
        });
    }

    /// <summary>
    /// No call the clients make grants a right, so no user holds one.
    /// </summary>
    private Reply HasRight(Call call)
    {
        return Json(false);
    }

    /// <summary>
    /// Gives the installation the next id and, when the unit is known, the unit's name.
    /// </summary>
    private Reply RegisterInstallation(Call call)
    {
        JObject installation = call.ReadJson();
        installation["Id"] = ++installationCount;
        if (orgUnits.TryGetValue((string)installation["OrgUnit"] ?? string.Empty, out string name))
        {
            installation["OrgUnitDisplayName"] = name;
        }

        return Json(installation);
    }

    private Reply ReportClientError(Call call)
    {
        clientErrors.Add(call.ReadJson());
        return Json(true);
    }

    private Reply GetSettings(Call call)
    {
        string orgUnit = call.Query["orgUnitID"];
        if (!call.User.OrgUnits.Contains(orgUnit, NoCase))
        {
            return new Reply(404, null, null);
        }

        var values = new JArray(settings.Values.Where(setting => NoCase.Equals(setting.OrgUnit, orgUnit)).Select(setting => new JObject
        {
            ["Setting"] = setting.Code,
            ["ValueAsCanonicalString"] = setting.Value,
            ["CanBeOverriden"] = setting.CanBeOverridden,
            ["HasBinaryData"] = setting.Binary != null,
            ["RetrievedAtUtc"] = DateTime.UtcNow
        }));
        return Json(values);
    }

    private Reply DownloadSetting(Call call)
    {
        settings.TryGetValue(call.Query["orgUnitID"] + "/" + call.Query["settingCode"], out Setting setting);
        if (setting?.Binary == null || !call.User.OrgUnits.Contains(setting.OrgUnit, NoCase))
        {
            return new Reply(404, null, null);
        }

        return new Reply(200, setting.BinaryType, setting.Binary);
    }

    /// <summary>
    /// Keeps the bytes as the unit's binary value and answers with the media type they were sent as.
    /// </summary>
    private Reply UploadSetting(Call call)
    {
        string orgUnit = call.Query["orgUnitID"];
        if (!call.User.OrgUnits.Contains(orgUnit, NoCase))
        {
            return new Reply(404, null, null);
        }

        Setting setting = GetSetting(orgUnit, call.Query["settingCode"]);
        setting.Binary = call.Body;
        setting.BinaryType = call.ContentType;
        return Json(call.ContentType);
    }

    private Setting GetSetting(string orgUnit, string code)
    {
        string key = orgUnit + "/" + code;
        if (!settings.TryGetValue(key, out Setting setting))
        {
            setting = new Setting { OrgUnit = orgUnit, Code = code };
            settings[key] = setting;
        }

        return setting;
    }

    private JObject OrgUnitInfo(string code)
    {
        orgUnits.TryGetValue(code, out string name);
        return new JObject { ["Code"] = code, ["DisplayName"] = name };
    }

    private IEnumerable<Scan> VisibleScans(User user)
    {
        return scans.Where(scan => scan.State == ScanState.Current && user.OrgUnits.Contains(scan.OrgUnit, NoCase));
    }

    private Scan FindScan(string key)
    {
        return scans.LastOrDefault(scan => scan.Key == key);
    }

    private Scan FindVisible(User user, string key)
    {
        return VisibleScans(user).FirstOrDefault(scan => scan.Key == key);
    }

    private Scan FindVisible(Call call)
    {
        return FindVisible(call.User, call.Get(1922797701));
    }

    /// <summary>
    /// The scan of the call, or with the flag set all visible scans of its person.
    /// </summary>
    private List<Scan> Affected(Call call)
    {
        Scan scan = FindVisible(call);
        if (scan == null)
        {
            return new List<Scan>();
        }

        if (call.Get(1922799012) != bool.TrueString)
        {
            return new List<Scan> { scan };
        }

        return VisibleScans(call.User).Where(other => NoCase.Equals(other.Person, scan.Person)).ToList();
    }

    private static Reply Json(object value)
    {
        JToken token = value as JToken ?? (value == null ? JValue.CreateNull() : new JValue(value));
        return new Reply(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(token.ToString(Formatting.None)));
    }

    private IReadOnlyList<T> Snapshot<T>(List<T> list)
    {
        lock (sync)
        {
            return list.ToList();
        }
    }

    /// <summary>
    /// A call the server received: the installation id header and the User-Agent.
    /// </summary>
    public sealed class Request
    {
        public Request(string installationId, string userAgent)
        {
            InstallationId = installationId;
            UserAgent = userAgent;
        }

        public string InstallationId { get; }

        public string UserAgent { get; }
    }

    private sealed class Call
    {
        public Dictionary<string, string> Query;

        public byte[] Body;

        public string ContentType;

        public User User;

        public string Get(int nameId)
        {
            Query.TryGetValue(StringTable.Resolve(nameId), out string value);
            return value;
        }

        public JObject ReadJson()
        {
            return JObject.Parse(Encoding.UTF8.GetString(Body));
        }
    }

    private sealed class Reply
    {
        public Reply(int status, string contentType, byte[] body)
        {
            Status = status;
            ContentType = contentType;
            Body = body;
        }

        public int Status { get; }

        public string ContentType { get; }

        public byte[] Body { get; }
    }

    private sealed class User
    {
        public string Login;

        public string DisplayName;

        public string Home;

        public List<string> OrgUnits;

        public bool AccessEnded;
    }

    private enum ScanState
    {
        Current,
        Deleted,
        Renamed
    }

    private sealed class Scan
    {
        public Scan(string key, string orgUnit)
        {
            Key = key;
            OrgUnit = orgUnit;
            int space = key.IndexOf(' ');
            Person = space < 0 ? key : key.Substring(0, space);
        }

        public string Key { get; }

        public string Person { get; }

        public string OrgUnit;

        public ScanState State;

        public byte[] RawData;

        public byte[] Drawing;

        public readonly List<JObject> Surveys = new List<JObject>();

        public Scan CopyAs(string key)
        {
            var copy = new Scan(key, OrgUnit) { RawData = RawData, Drawing = Drawing };
            copy.Surveys.AddRange(Surveys);
            return copy;
        }
    }

    private sealed class Setting
    {
        public string OrgUnit;

        public string Code;

        public string Value;

        public bool CanBeOverridden;

        public byte[] Binary;

        public string BinaryType;
    }
}
