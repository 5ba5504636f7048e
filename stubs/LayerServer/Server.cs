// Stand-in for the Layer service (Firestore REST API, the Cloud Functions revitIdLookup, forge-revitPublishCompleted and forge-revitDataSync, sign-in with token refresh, and file storage): one small HTTP server on 127.0.0.1 working on documents it keeps in memory, seeded from a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LayerServer
{
    public class Server
    {
        /// <summary>
        /// Only the (default) database is matched, and documents are keyed by path alone. So every
        /// project id in a URL or a document name reaches the same in-memory store, unlike
        /// Firestore, which keeps each project's data apart.
        /// </summary>
        private const string DocumentsMarker = "/databases/(default)/documents";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly object _lock = new object();
        private readonly SortedDictionary<string, Document> _documents = new SortedDictionary<string, Document>(StringComparer.Ordinal);
        private readonly JArray _users;
        private readonly Dictionary<string, Session> _idTokens = new Dictionary<string, Session>();
        private readonly Dictionary<string, string> _refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, StoredObject> _objects = new Dictionary<string, StoredObject>();
        private readonly JArray _dataSync = new JArray();
        private HttpListener _listener;
        private DateTime _lastTime;

        /// <summary>
        /// Seed file: {"users":[{uid,email,password,displayName}], "documents":{"path":{fields}}}.
        /// </summary>
        public Server(string seedPath)
        {
            var seed = Parse(File.ReadAllText(seedPath));
            _users = (JArray)seed["users"] ?? new JArray();
            foreach (var document in ((JObject)seed["documents"] ?? new JObject()).Properties())
            {
                Upsert(document.Name, (JObject)document.Value, null, Now());
            }
        }

        /// <summary>
        /// Lifetime of the id tokens the server issues, in seconds.
        /// </summary>
        private const int TokenLifetimeSeconds = 3600;

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            var listener = _listener;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (Exception)
                    {
                        // Stop closes the listener, which ends GetContext.
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private void Handle(HttpListenerContext context)
        {
            Answer answer;
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                answer = Route(context.Request, body);
            }
            catch (JsonException ex)
            {
                answer = Error(400, "INVALID_ARGUMENT", ex.Message);
            }
            catch (Exception ex)
            {
                answer = Error(500, "INTERNAL", ex.Message);
            }

            try
            {
                var response = context.Response;
                response.StatusCode = answer.Status;
                if (answer.Body != null)
                {
                    response.ContentType = answer.ContentType;
                    response.ContentLength64 = answer.Body.Length;
                    response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private Answer Route(HttpListenerRequest request, byte[] body)
        {
            var rawUrl = request.RawUrl;
            var queryStart = rawUrl.IndexOf('?');
            var path = Uri.UnescapeDataString(queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart));
            var query = ParseQuery(queryStart < 0 ? string.Empty : rawUrl.Substring(queryStart + 1), false);
            var method = request.HttpMethod;

            var markerIndex = path.IndexOf(DocumentsMarker, StringComparison.Ordinal);
            if (path.StartsWith("/v1/projects/", StringComparison.Ordinal) && markerIndex > 0)
            {
                var root = path.Substring(4, markerIndex + DocumentsMarker.Length - 4);
                return Firestore(request, method, root, path.Substring(markerIndex + DocumentsMarker.Length), query, body);
            }
            if (path.StartsWith("/identitytoolkit.googleapis.com/v1/accounts:", StringComparison.Ordinal) && method == "POST")
            {
                // Only accounts:signInWithPassword is served; any other accounts method gets a 400
                // here.
                return path.EndsWith(":signInWithPassword", StringComparison.Ordinal)
                    ? SignIn(Parse(Encoding.UTF8.GetString(body)))
                    : Error(400, "INVALID_ARGUMENT", "INVALID_IDP_RESPONSE");
            }
            if (path == "/securetoken.googleapis.com/v1/token" && method == "POST")
            {
                return Refresh(ParseQuery(Encoding.UTF8.GetString(body), true));
            }
            if (path.StartsWith("/v0/b/", StringComparison.Ordinal))
            {
                return Storage(request, method, path.Substring("/v0/b/".Length), query, body);
            }
            var segments = path.Trim('/').Split('/');
            if (segments.Length == 3 && segments[1] == "us-central1")
            {
                return Function(request, method, segments[2], query, body);
            }
            return Error(404, "NOT_FOUND", "No route for " + method + " " + path);
        }

        // ---- Firestore REST ----

        private Answer Firestore(HttpListenerRequest request, string method, string root, string rest, Dictionary<string, List<string>> query, byte[] body)
        {
            var action = string.Empty;
            var lastSegment = rest.Substring(rest.LastIndexOf('/') + 1);
            var colon = lastSegment.LastIndexOf(':');
            if (colon >= 0)
            {
                action = lastSegment.Substring(colon + 1);
                rest = rest.Substring(0, rest.Length - lastSegment.Length + colon);
            }
            var path = rest.Trim('/');
            var isDocument = path.Length > 0 && path.Split('/').Length % 2 == 0;

            // Access here is all or nothing. Any unexpired id token may read and write every
            // document, and a GET of a single document under config/ needs no token. Firestore
            // instead applies the project's security rules to each request.
            if (!(method == "GET" && action == string.Empty && isDocument && path.StartsWith("config/", StringComparison.Ordinal)) && UserOf(request) == null)
            {
                return Error(401, "UNAUTHENTICATED", "Request is missing a valid id token.");
            }

            lock (_lock)
            {
                switch (action)
                {
                    case "commit":
                        return Commit(Parse(Encoding.UTF8.GetString(body)));
                    case "batchGet":
                        return BatchGet(root, Parse(Encoding.UTF8.GetString(body)));
                    case "runQuery":
                        return RunQuery(root, path, Parse(Encoding.UTF8.GetString(body)));
                    case "":
                        break;
                    default:
                        return Error(400, "INVALID_ARGUMENT", "Unknown method :" + action);
                }

                if (method == "GET" && isDocument)
                {
                    return _documents.TryGetValue(path, out var document)
                        ? Json(200, ToJson(root, path, document))
                        : Error(404, "NOT_FOUND", $"Document \"{root}/{path}\" not found.");
                }
                if (method == "GET" && path.Length > 0)
                {
                    return List(root, path, query);
                }
                if (method == "PATCH" && isDocument)
                {
                    var fields = (JObject)Parse(Encoding.UTF8.GetString(body))["fields"] ?? new JObject();
                    query.TryGetValue("updateMask.fieldPaths", out var mask);
                    return Json(200, ToJson(root, path, Upsert(path, fields, mask, Now())));
                }
                if (method == "POST" && !isDocument && path.Length > 0)
                {
                    var text = Encoding.UTF8.GetString(body);
                    var fields = (JObject)(text.Trim().Length == 0 ? null : Parse(text)["fields"]) ?? new JObject();
                    // The new id is always random (20 characters); the documentId query parameter,
                    // which Firestore's createDocument accepts, is ignored here.
                    var id = NewId(20);
                    return Json(200, ToJson(root, path + "/" + id, Upsert(path + "/" + id, fields, null, Now())));
                }
                if (method == "DELETE" && isDocument)
                {
                    _documents.Remove(path);
                    return Json(200, new JObject());
                }
            }
            return Error(400, "INVALID_ARGUMENT", "Unsupported request " + method + " " + path);
        }

        /// <summary>
        /// Direct children of a collection, by id; the page token is the last id given (URL-safe).
        /// </summary>
        private Answer List(string root, string collection, Dictionary<string, List<string>> query)
        {
            // The page token is the base64url of the last id returned, not Firestore's opaque
            // token; orderBy, mask and showMissing are not read at all.
            var after = query.TryGetValue("pageToken", out var token) ? FromToken(token.Last()) : null;
            var pageSize = query.TryGetValue("pageSize", out var size) ? int.Parse(size.Last(), CultureInfo.InvariantCulture) : int.MaxValue;
            var children = _documents.Keys
                .Where(k => ParentOf(k) == collection && (after == null || string.CompareOrdinal(k, after) > 0))
                .ToList();

            var result = new JObject();
            var page = children.Take(pageSize).ToList();
            if (page.Count > 0)
            {
                result["documents"] = new JArray(page.Select(k => ToJson(root, k, _documents[k])));
            }
            if (children.Count > page.Count)
            {
                result["nextPageToken"] = ToToken(page.Last());
            }
            return Json(200, result);
        }

        /// <summary>
        /// Applies the writes in order: update (with an updateMask: masked fields; without: full
        /// replace; both upsert) or delete.
        /// </summary>
        private Answer Commit(JObject body)
        {
            // Only update, updateMask and delete are read from each write. Preconditions such as
            // currentDocument, and updateTransforms, which Firestore applies, are ignored here.
            var time = Now();
            var results = new JArray();
            foreach (JObject write in (JArray)body["writes"] ?? new JArray())
            {
                if (write["delete"] != null)
                {
                    _documents.Remove(Normalise((string)write["delete"]));
                    results.Add(new JObject());
                    continue;
                }
                var update = (JObject)write["update"];
                var mask = write["updateMask"]?["fieldPaths"]?.Select(p => (string)p).ToList();
                Upsert(Normalise((string)update["name"]), (JObject)update["fields"] ?? new JObject(), mask, time);
                results.Add(new JObject { ["updateTime"] = time });
            }
            return Json(200, new JObject { ["writeResults"] = results, ["commitTime"] = time });
        }

        private Answer BatchGet(string root, JObject body)
        {
            var time = Now();
            var results = new JArray();
            foreach (var name in ((JArray)body["documents"] ?? new JArray()).Select(n => (string)n))
            {
                var path = Normalise(name);
                results.Add(_documents.TryGetValue(path, out var document)
                    ? new JObject { ["found"] = ToJson(root, path, document), ["readTime"] = time }
                    : new JObject { ["missing"] = name, ["readTime"] = time });
            }
            return Json(200, results);
        }

        /// <summary>
        /// Query over the direct children of the parent document: fieldFilter EQUAL (dotted
        /// paths) and compositeFilter AND.
        /// </summary>
        private Answer RunQuery(string root, string parent, JObject body)
        {
            // Only from[0] and where are read. orderBy, limit, offset, select and allDescendants,
            // which Firestore honours, are ignored, so every matching direct child comes back in
            // ordinal path order.
            var time = Now();
            var structuredQuery = body["structuredQuery"];
            var collectionId = (string)structuredQuery["from"][0]["collectionId"];
            var collection = parent.Length == 0 ? collectionId : parent + "/" + collectionId;

            var results = new JArray();
            foreach (var entry in _documents.Where(d => ParentOf(d.Key) == collection))
            {
                if (Matches(entry.Value.Fields, structuredQuery["where"]))
                {
                    results.Add(new JObject { ["document"] = ToJson(root, entry.Key, entry.Value), ["readTime"] = time });
                }
            }
            if (results.Count == 0)
            {
                results.Add(new JObject { ["readTime"] = time });
            }
            return Json(200, results);
        }

        private static bool Matches(JObject fields, JToken where)
        {
            if (where == null)
            {
                return true;
            }
            if (where["compositeFilter"] is JObject composite)
            {
                return (string)composite["op"] == "AND" && composite["filters"].All(f => Matches(fields, f));
            }
            if (where["fieldFilter"] is JObject filter && (string)filter["op"] == "EQUAL")
            {
                var actual = Find(fields, (string)filter["field"]["fieldPath"]);
                return actual != null && JToken.DeepEquals(ToPlain(actual), ToPlain(filter["value"]));
            }
            // Any filter other than an EQUAL field filter or an AND composite matches nothing
            // here, where Firestore would evaluate it (OR, range, array and unary filters).
            return false;
        }

        private Document Upsert(string path, JObject fields, List<string> mask, string time)
        {
            if (!_documents.TryGetValue(path, out var document))
            {
                document = new Document { Fields = new JObject(), CreateTime = time };
                _documents[path] = document;
            }
            if (mask == null)
            {
                document.Fields = (JObject)NormaliseValues(fields.DeepClone());
            }
            else
            {
                foreach (var fieldPath in mask)
                {
                    var value = Find(fields, fieldPath);
                    if (value != null)
                    {
                        SetField(document.Fields, fieldPath, NormaliseValues(value.DeepClone()));
                    }
                    else
                    {
                        RemoveField(document.Fields, fieldPath);
                    }
                }
            }
            document.UpdateTime = time;
            return document;
        }

        private static JToken Find(JObject fields, string fieldPath)
        {
            JToken value = null;
            foreach (var name in fieldPath.Split('.'))
            {
                value = fields?[name];
                fields = value?["mapValue"]?["fields"] as JObject;
            }
            return value;
        }

        private static void SetField(JObject fields, string fieldPath, JToken value)
        {
            var names = fieldPath.Split('.');
            foreach (var name in names.Take(names.Length - 1))
            {
                if (!(fields[name]?["mapValue"]?["fields"] is JObject inner))
                {
                    inner = new JObject();
                    fields[name] = new JObject { ["mapValue"] = new JObject { ["fields"] = inner } };
                }
                fields = inner;
            }
            fields[names.Last()] = value;
        }

        private static void RemoveField(JObject fields, string fieldPath)
        {
            var names = fieldPath.Split('.');
            foreach (var name in names.Take(names.Length - 1))
            {
                fields = fields?[name]?["mapValue"]?["fields"] as JObject;
            }
            fields?.Remove(names.Last());
        }

        /// <summary>
        /// integerValue as a string, timestampValue in UTC.
        /// </summary>
        private static JToken NormaliseValues(JToken token)
        {
            foreach (var property in ((token as JContainer)?.DescendantsAndSelf() ?? Enumerable.Empty<JToken>()).OfType<JObject>().SelectMany(o => o.Properties()).ToList())
            {
                if (property.Name == "integerValue" && property.Value.Type == JTokenType.Integer)
                {
                    property.Value = property.Value.ToString();
                }
                else if (property.Name == "timestampValue" && property.Value.Type == JTokenType.String
                    && DateTimeOffset.TryParse((string)property.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var timestamp))
                {
                    property.Value = FormatTime(timestamp.UtcDateTime);
                }
            }
            return token;
        }

        /// <summary>
        /// Firestore value as plain JSON.
        /// </summary>
        private static JToken ToPlain(JToken value)
        {
            var entry = (value as JObject)?.Properties().FirstOrDefault();
            switch (entry?.Name)
            {
                case null:
                case "nullValue":
                    return JValue.CreateNull();
                case "mapValue":
                    var map = new JObject();
                    foreach (var field in (entry.Value["fields"] as JObject ?? new JObject()).Properties())
                    {
                        map[field.Name] = ToPlain(field.Value);
                    }
                    return map;
                case "arrayValue":
                    return new JArray((entry.Value["values"] as JArray ?? new JArray()).Select(ToPlain));
                case "integerValue":
                    return (long)entry.Value;
                case "doubleValue":
                    return (double)entry.Value;
                default:
                    return entry.Value.DeepClone();
            }
        }

        private static JObject ToJson(string root, string path, Document document)
        {
            return new JObject
            {
                ["name"] = root + "/" + path,
                ["fields"] = document.Fields.DeepClone(),
                ["createTime"] = document.CreateTime,
                ["updateTime"] = document.UpdateTime
            };
        }

        /// <summary>
        /// Document path relative to the documents root, whatever the project id in the name.
        /// </summary>
        private static string Normalise(string name)
        {
            var index = name.IndexOf(DocumentsMarker + "/", StringComparison.Ordinal);
            return (index < 0 ? name : name.Substring(index + DocumentsMarker.Length + 1)).Trim('/');
        }

        private static string ParentOf(string path)
        {
            var index = path.LastIndexOf('/');
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        // ---- Cloud Functions ----

        private Answer Function(HttpListenerRequest request, string method, string name, Dictionary<string, List<string>> query, byte[] body)
        {
            if (name == "revitIdLookup" && method == "GET")
            {
                lock (_lock)
                {
                    return RevitIdLookup(query);
                }
            }
            if (name == "forge-revitPublishCompleted" && method == "POST")
            {
                var data = Parse(Encoding.UTF8.GetString(body));
                var upload = new JObject
                {
                    ["id"] = new JObject { ["stringValue"] = (string)data["uploadGroupId"] },
                    ["projectId"] = new JObject { ["stringValue"] = string.Empty },
                    ["files"] = new JObject { ["arrayValue"] = new JObject { ["values"] = new JArray(((JArray)data["files"] ?? new JArray()).Select(f => new JObject { ["stringValue"] = (string)f })) } }
                };
                lock (_lock)
                {
                    var userPath = "users/" + (string)data["userId"];
                    var uploads = _documents.TryGetValue(userPath, out var user) ? Find(user.Fields, "pendingRevitUploads")?["arrayValue"]?["values"] as JArray : null;
                    uploads = (JArray)uploads?.DeepClone() ?? new JArray();
                    uploads.Add(new JObject { ["mapValue"] = new JObject { ["fields"] = upload } });
                    var fields = new JObject { ["pendingRevitUploads"] = new JObject { ["arrayValue"] = new JObject { ["values"] = uploads } } };
                    Upsert(userPath, fields, new List<string> { "pendingRevitUploads" }, Now());
                }
                return Json(200, new JObject());
            }
            if (name == "forge-revitDataSync" && (method == "POST" || method == "GET"))
            {
                if (UserOf(request) == null)
                {
                    return Error(401, "UNAUTHENTICATED", "Request is missing a valid id token.");
                }
                lock (_lock)
                {
                    if (method == "GET")
                    {
                        return Json(200, _dataSync.DeepClone());
                    }
                    _dataSync.Add(JsonConvert.DeserializeObject<JToken>(Encoding.UTF8.GetString(body), JsonSettings));
                }
                return Json(200, new JObject());
            }
            return Error(404, "NOT_FOUND", "No function " + method + " " + name);
        }

        /// <summary>
        /// Projects of the user's active links, by model id (connectedRevitModels key or legacy
        /// revitId) or by model file name (with or without its extension); 204 when none.
        /// </summary>
        private Answer RevitIdLookup(Dictionary<string, List<string>> query)
        {
            var uid = query.TryGetValue("uid", out var uids) ? uids.Last() : null;
            var projectIds = _documents
                .Where(d => ParentOf(d.Key) == "users/" + uid + "/projects" && (string)Find(d.Value.Fields, "status")?["stringValue"] == "active")
                .Select(d => (string)Find(d.Value.Fields, "projectId")?["stringValue"])
                .Where(id => id != null && _documents.ContainsKey("projects/" + id))
                .Distinct();

            var projects = new JArray();
            foreach (var projectId in projectIds)
            {
                var fields = _documents["projects/" + projectId].Fields;
                var models = ToPlain(Find(fields, "connectedRevitModels")) as JObject ?? new JObject();
                if (query.TryGetValue("revitId", out var revitIds))
                {
                    var revitId = revitIds.Last();
                    if (models[revitId] != null || (string)Find(fields, "revitId")?["stringValue"] == revitId)
                    {
                        projects.Add(new JObject { ["id"] = projectId });
                    }
                }
                else
                {
                    var fileName = query.TryGetValue("filename", out var fileNames) ? fileNames.Last() : string.Empty;
                    if (models.Properties().Any(m => (string)m.Value["name"] == fileName || (string)m.Value["name"] == Path.GetFileNameWithoutExtension(fileName)))
                    {
                        projects.Add(new JObject { ["id"] = projectId, ["name"] = ToPlain(Find(fields, "name")), ["connectedRevitModels"] = models });
                    }
                }
            }
            return projects.Count == 0 ? new Answer { Status = 204 } : Json(200, new JObject { ["projects"] = projects });
        }

        // ---- Sign-in and tokens ----

        private Answer SignIn(JObject body)
        {
            var user = _users.FirstOrDefault(u => string.Equals((string)u["email"], (string)body["email"], StringComparison.OrdinalIgnoreCase)
                && (string)u["password"] == (string)body["password"]);
            if (user == null)
            {
                return Json(400, new JObject { ["error"] = new JObject { ["code"] = 400, ["message"] = "INVALID_PASSWORD" } });
            }

            var refreshToken = NewId(40);
            lock (_lock)
            {
                _refreshTokens[refreshToken] = (string)user["uid"];
            }
            return Json(200, new JObject
            {
                ["localId"] = user["uid"],
                ["email"] = user["email"],
                ["displayName"] = user["displayName"],
                ["idToken"] = IssueIdToken((string)user["uid"]),
                ["refreshToken"] = refreshToken,
                ["expiresIn"] = TokenLifetimeSeconds.ToString(CultureInfo.InvariantCulture)
            });
        }

        private Answer Refresh(Dictionary<string, List<string>> form)
        {
            string uid = null;
            var refreshToken = form.TryGetValue("refresh_token", out var tokens) ? tokens.Last() : null;
            lock (_lock)
            {
                if (refreshToken == null || !_refreshTokens.TryGetValue(refreshToken, out uid))
                {
                    return Json(400, new JObject { ["error"] = new JObject { ["code"] = 400, ["message"] = "INVALID_REFRESH_TOKEN" } });
                }
            }
            return Json(200, new JObject
            {
                ["id_token"] = IssueIdToken(uid),
                ["refresh_token"] = refreshToken,
                ["expires_in"] = TokenLifetimeSeconds.ToString(CultureInfo.InvariantCulture),
                ["user_id"] = uid
            });
        }

        private string IssueIdToken(string uid)
        {
            // The id token is a random 40-character string looked up in _idTokens, not a signed
            // JWT as the Identity Toolkit issues, so it cannot be decoded or checked anywhere but
            // this server.
            var token = NewId(40);
            lock (_lock)
            {
                _idTokens[token] = new Session { Uid = uid, Expires = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds) };
            }
            return token;
        }

        /// <summary>
        /// The user of a valid, unexpired "Bearer" id token, else null.
        /// </summary>
        private string UserOf(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return null;
            }
            lock (_lock)
            {
                return _idTokens.TryGetValue(header.Substring("Bearer ".Length).Trim(), out var session) && session.Expires > DateTime.UtcNow ? session.Uid : null;
            }
        }

        // ---- Storage ----

        private Answer Storage(HttpListenerRequest request, string method, string rest, Dictionary<string, List<string>> query, byte[] body)
        {
            var index = rest.IndexOf("/o", StringComparison.Ordinal);
            if (index < 0)
            {
                return Error(404, "NOT_FOUND", "No route for storage " + rest);
            }
            var bucket = rest.Substring(0, index);
            var objectPart = rest.Substring(index + 2);

            // Storage checks no id token here, while Firebase Storage applies its security rules.
            // An upload must be a multipart body with the metadata part first; resumable and plain
            // media uploads are not handled, and a missing boundary throws, which gives a 500.
            if (method == "POST" && objectPart.Length == 0)
            {
                var boundary = request.ContentType.Split(';').Select(p => p.Trim())
                    .First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring("boundary=".Length).Trim('"');
                var parts = SplitMultipart(body, boundary);
                var resource = Parse(Encoding.UTF8.GetString(parts[0]));
                var name = query.TryGetValue("name", out var names) ? names.Last() : (string)resource["name"];
                var stored = new StoredObject
                {
                    Bytes = parts[1],
                    Resource = new JObject
                    {
                        ["name"] = name,
                        ["bucket"] = bucket,
                        ["contentType"] = resource["contentType"] ?? "application/octet-stream",
                        ["size"] = parts[1].Length.ToString(CultureInfo.InvariantCulture),
                        ["metadata"] = resource["metadata"] ?? new JObject(),
                        ["downloadTokens"] = Guid.NewGuid().ToString()
                    }
                };
                lock (_lock)
                {
                    _objects[bucket + "/" + name] = stored;
                }
                return Json(200, stored.Resource);
            }
            // Object DELETE and metadata PATCH, which Firebase Storage supports, fall through to
            // the 400 below.
            if (method == "GET" && objectPart.StartsWith("/", StringComparison.Ordinal))
            {
                StoredObject stored;
                lock (_lock)
                {
                    _objects.TryGetValue(bucket + "/" + objectPart.Substring(1), out stored);
                }
                if (stored == null)
                {
                    return Error(404, "NOT_FOUND", "No object " + objectPart.Substring(1));
                }
                return query.TryGetValue("alt", out var alt) && alt.Last() == "media"
                    ? new Answer { Status = 200, ContentType = (string)stored.Resource["contentType"], Body = stored.Bytes }
                    : Json(200, stored.Resource);
            }
            return Error(400, "INVALID_ARGUMENT", "Unsupported storage request " + method + " " + rest);
        }

        /// <summary>
        /// The contents of each part of a multipart body, without the part headers.
        /// </summary>
        private static List<byte[]> SplitMultipart(byte[] body, string boundary)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var starts = new List<int>();
            for (var i = IndexOf(body, delimiter, 0); i >= 0; i = IndexOf(body, delimiter, i + delimiter.Length))
            {
                starts.Add(i);
            }

            var parts = new List<byte[]>();
            for (var n = 0; n + 1 < starts.Count; n++)
            {
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), starts[n]);
                var contentStart = headersEnd + 4;
                var contentEnd = starts[n + 1] - 2;
                var part = new byte[Math.Max(0, contentEnd - contentStart)];
                Array.Copy(body, contentStart, part, 0, part.Length);
                parts.Add(part);
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        // ---- Helpers ----

        /// <summary>
        /// A new time for every change, so each write gets its own updateTime.
        /// </summary>
        private string Now()
        {
            lock (_lock)
            {
                var time = DateTime.UtcNow;
                _lastTime = time > _lastTime ? time : _lastTime.AddTicks(1);
                return FormatTime(_lastTime);
            }
        }

        private static string FormatTime(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }

        private static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, JsonSettings);
        }

        private static Dictionary<string, List<string>> ParseQuery(string text, bool form)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (var pair in text.Split('&').Where(p => p.Length > 0))
            {
                var parts = pair.Split(new[] { '=' }, 2).Select(p => Uri.UnescapeDataString(form ? p.Replace('+', ' ') : p)).ToArray();
                if (!result.TryGetValue(parts[0], out var values))
                {
                    result[parts[0]] = values = new List<string>();
                }
                values.Add(parts.Length > 1 ? parts[1] : string.Empty);
            }
            return result;
        }

        private static string NewId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Concat(Guid.NewGuid().ToByteArray()).ToArray();
            return new string(bytes.Take(length).Select(b => chars[b % chars.Length]).ToArray());
        }

        private static string ToToken(string key)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string FromToken(string token)
        {
            var base64 = token.Replace('-', '+').Replace('_', '/');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
        }

        private static Answer Json(int status, JToken content)
        {
            return new Answer { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(content.ToString(Formatting.None)) };
        }

        private static Answer Error(int status, string statusName, string message)
        {
            return Json(status, new JObject { ["error"] = new JObject { ["code"] = status, ["message"] = message, ["status"] = statusName } });
        }

        private class Document
        {
            public JObject Fields;
            public string CreateTime;
            public string UpdateTime;
        }

        private class Session
        {
            public string Uid;
            public DateTime Expires;
        }

        private class StoredObject
        {
            public JObject Resource;
            public byte[] Bytes;
        }

        private class Answer
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
        }
    }
}
