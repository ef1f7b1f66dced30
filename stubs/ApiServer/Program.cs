// Stands in for the ElnoLin backend API (shared/API.md): user accounts, patients, practices, protocols, emergency plans,
// dose and reaction logs, and the practice side under /practice-admin/. Data lives in memory and in the JSON file of
// ELNOLIN_API_DATA (photos in a folder beside it); the practice's configuration is seed.json. Access tokens last
// ELNOLIN_TOKEN_SECONDS (default 3600). Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

public static class Program
{
    public static Task Main(string[] args) => ApiHost.Build(args, Environment.GetEnvironmentVariable("ELNOLIN_API_DATA")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elnolin-api.json")).RunAsync();
}

public static class ApiHost
{
    /// <summary>Starts the server in this process on a free loopback port, keeping its data in dataFile (created when
    /// missing). Returns the app (StopAsync/DisposeAsync it) and its base address, e.g. http://127.0.0.1:41234.</summary>
    public static async Task<(WebApplication app, string url)> StartAsync(string dataFile)
    {
        var app = Build(["--urls", "http://127.0.0.1:0"], dataFile, quiet: true);
        await app.StartAsync();
        return (app, app.Urls.First());
    }

    public static WebApplication Build(string[] args, string dataFile, bool quiet = false)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (quiet) builder.Logging.ClearProviders();
        var app = builder.Build();
        new Api(dataFile).Map(app);
        return app;
    }
}

class ApiError(int status, string message) : Exception(message) { public int Status => status; }

record Req(HttpContext H, User U, JsonObject B)
{
    public string R(string k) => H.Request.RouteValues[k]?.ToString();
    public string Base => $"{H.Request.Scheme}://{H.Request.Host}";
}

class Api(string dataFile)
{
    static readonly JsonSerializerOptions J = new(JsonSerializerDefaults.Web) { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    const long SeedTime = 1704067200000;
    readonly Seed seed = JsonSerializer.Deserialize<Seed>(typeof(Api).Assembly.GetManifestResourceStream("seed.json"), J);
    readonly string imgDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), Path.GetFileNameWithoutExtension(dataFile) + "-images");
    readonly long tokenMs = 1000L * (int.TryParse(Environment.GetEnvironmentVariable("ELNOLIN_TOKEN_SECONDS"), out var s) ? s : 3600);
    Db db;
    string snapshot;
    readonly object gate = new();

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    static string Rand(int n = 32) => Convert.ToHexString(RandomNumberGenerator.GetBytes(n)).ToLowerInvariant();
    static ApiError Bad(string m) => new(400, m);
    static ApiError NotFound(string m) => new(404, m);
    static IResult Fail(int status, string m) => Results.Json(new { errors = new[] { new { message = m } } }, J, statusCode: status);
    static readonly IResult Unauthorized = Results.Json(new { message = "Unauthorized" }, J, statusCode: 401);

    // Request values arrive as JSON strings mostly: "123" for numbers, "True"/"true" for flags.
    static string Str(JsonNode n) => n switch { null => null, JsonValue v when v.TryGetValue(out string t) => t, _ => n.ToJsonString() };
    static long? Long(JsonNode n) => double.TryParse(Str(n), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : null;
    static int? Int(JsonNode n) => (int?)Long(n);
    static bool? Bool(JsonNode n) => Str(n)?.Trim().ToLowerInvariant() switch { "true" or "1" => true, "false" or "0" => false, _ => null };
    static T Need<T>(T? v, string k) where T : struct => v ?? throw Bad($"{k} is required.");
    static string Need(string v, string k) => string.IsNullOrWhiteSpace(v) ? throw Bad($"{k} is required.") : v.Trim();

    static string Hash(string pw)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(pw, salt, 100_000, HashAlgorithmName.SHA256, 32));
    }
    static bool Verify(string hash, string pw)
    {
        var p = hash.Split(':');
        return pw != null && CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(p[1]),
            Rfc2898DeriveBytes.Pbkdf2(pw, Convert.FromBase64String(p[0]), 100_000, HashAlgorithmName.SHA256, 32));
    }
    static void CheckPassword(string pw, string confirm)
    {
        if (pw == null || pw.Length < 8 || pw.Length > 30 || !pw.Any(char.IsLetter) || !pw.Any(char.IsDigit) || pw.All(char.IsLetterOrDigit))
            throw Bad("Password must be 8 to 30 characters long and contain letters, numbers and a special character.");
        if (pw != confirm) throw Bad("Password and confirm password do not match.");
    }
    static int[] Ver(string v) => (v ?? "").Split('.').Select(x => int.TryParse(x, out var i) ? i : 0).Concat(new int[4]).Take(4).ToArray();

    void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataFile)));
        File.WriteAllText(dataFile, snapshot = JsonSerializer.Serialize(db, J));
    }

    User Authorize(HttpContext h)
    {
        var a = h.Request.Headers.Authorization.ToString();
        var t = a.StartsWith("Bearer ") ? db.Tokens.Find(x => x.Access == a[7..].Trim() && x.Expires > Now) : null;
        return t == null ? null : db.Users.Find(u => u.Id == t.UserId);
    }
    Token Issue(User u)
    {
        var t = new Token { Access = Rand(), Refresh = Rand(), UserId = u.Id, Expires = Now + tokenMs };
        db.Tokens.Add(t);
        return t;
    }
    User ByEmail(string email) => db.Users.Find(u => string.Equals(u.EmailId, email?.Trim(), StringComparison.OrdinalIgnoreCase));
    Patient Pat(Req r, string id) => db.Patients.Find(p => p.Id.ToString() == id?.Trim() && p.UserId == r.U.Id) ?? throw NotFound("Patient not found.");
    Patient AnyPat(Req r) => db.Patients.Find(p => p.Id.ToString() == r.R("patientId")) ?? throw NotFound("Patient not found.");
    Log LogOf(Req r, JsonNode id) => db.Logs.Find(l => l.Id == Int(id) && db.Patients.Any(p => p.Id == l.PatientId && p.UserId == r.U.Id)) ?? throw NotFound("Dose log not found.");
    Protocol Proto(int? id) => seed.Protocols.Find(x => x.Id == id);
    Practice PracticeOf(int? id) => seed.Practices.Find(x => x.Id == id);
    void Notify(int userId, string text) => db.Notices.Add(new Notice { UserId = userId, Text = text, CreatedAt = Now });

    object PatientJson(Patient p, string b)
    {
        var d = new Dictionary<string, object>
        {
            ["id"] = p.Id, ["userId"] = p.UserId, ["isActive"] = p.IsActive, ["firstName"] = p.FirstName, ["lastName"] = p.LastName,
            ["aka"] = p.Aka, ["dob"] = p.Dob, ["gender"] = p.Gender, ["height"] = p.Height, ["weight"] = p.Weight,
            ["createdAt"] = p.CreatedAt, ["updatedAt"] = p.UpdatedAt, ["isVerifiedByPractice"] = p.Verified,
            ["isEmergencyPlanVerified"] = p.PlanVerified && p.PlanPracticeId == p.PracticeId, ["isProtocolAssigned"] = p.Protocols.Count > 0,
        };
        if (p.Image != null) d["image"] = new { url = b + p.Image };
        if (p.PracticeId != null) d["patientPractice"] = new { isPalforziaOnlySelection = p.PalforziaOnly };
        return d;
    }
    static void Fill(Patient p, JsonObject b)
    {
        foreach (var (k, v) in b)
            switch (k)
            {
                case "firstName": p.FirstName = Str(v)?.Trim(); break;
                case "lastName": p.LastName = Str(v)?.Trim(); break;
                case "aka": p.Aka = Str(v)?.Trim(); break;
                case "gender": p.Gender = Str(v); break;
                case "height": p.Height = Str(v); break;
                case "weight": p.Weight = Str(v); break;
                case "dob": p.Dob = string.IsNullOrWhiteSpace(Str(v)) ? null : Long(v) ?? throw Bad("Date of birth must be epoch milliseconds."); break;
            }
        Need(p.FirstName, "firstName"); Need(p.LastName, "lastName"); Need(p.Dob, "dob");
        if (p.Dob > Now) throw Bad("Date of birth cannot be in the future.");
        p.UpdatedAt = Now;
    }
    static object Page<T>(List<T> all, string page, Func<T, object> map, int limit = 10)
    {
        var n = int.TryParse(page, out var x) && x > 0 ? x : 1;
        return new
        {
            total = all.Count, limit, from = all.Count == 0 ? 0 : (n - 1) * limit + 1, to = Math.Min(n * limit, all.Count),
            currentPage = n, nextPage = n * limit < all.Count ? n + 1 : (int?)null, data = all.Skip((n - 1) * limit).Take(limit).Select(map),
        };
    }

    static object ProtoJson(Protocol p) => new { p.Id, p.Name, p.PracticeId, p.IsActive, createdBy = 1, p.CreatedAt, p.UpdatedAt, p.AllowEdit, p.Type };
    List<Dose> DosesOf(int? protocolId, int? doseNumber) => Proto(protocolId)?.Dosage.Where(d => d.DoseNumber == doseNumber).ToList() ?? [];
    object Rows(int? protocolId, int? doseNumber, IEnumerable<Dose> all = null) =>
        (all ?? DosesOf(protocolId, doseNumber)).OrderBy(d => d.DoseNumber).ThenBy(d => d.Id).Select(d => new
        {
            d.Id, protocolId, d.DoseNumber, d.DoseIdentifier, d.DoseFormulation, d.Quantity, d.DoseUnit, isActive = true, createdBy = 1,
            Proto(protocolId).CreatedAt, Proto(protocolId).UpdatedAt,
        }).ToList();
    (EPlan cat, Named dose) PlanDose(int? catId, int? doseId)
    {
        var c = seed.EmergencyPlans.Find(x => x.Id == catId) ?? throw Bad($"Unknown emergency plan {catId}.");
        return (c, c.Dosage.Find(x => x.Id == doseId) ?? throw Bad($"Unknown dose {doseId} for {c.Name}."));
    }

    static string ReactionColor(string type) => type switch { "3" => "#F44336", "2" => "#FF9800", _ => "#FFC107" };
    object History(Log l) => new
    {
        l.Id, l.PatientId, l.DosingTime, skipDoseReasonId = l.SkipReasonId, l.ProtocolId, protocolName = Proto(l.ProtocolId)?.Name ?? "",
        dose = l.SkipReasonId != null ? "Skip Dose" : l.Manual ?? $"Dose {l.DoseNumber}",
        quantityAndUnit = string.Join(" + ", DosesOf(l.ProtocolId, l.DoseNumber).Select(d => $"{d.Quantity} {d.DoseUnit}")),
        reaction = l.Reactions.Count == 0 ? "None" : string.Join(", ", l.Reactions.Select(x => x.Symptom)),
        backgroundColor = l.SkipReasonId != null ? "#9E9E9E" : l.Reactions.Count > 0 ? "#F44336" : "#4CAF50", l.Comment,
        reactionDataList = l.Reactions.Select(x => new { reactionTimeStamp = x.Time, treatmentTimeStamp = x.TreatTime, symptom = x.Symptom, treatment = x.Treatment, backgroundColor = ReactionColor(x.ReactionType) }),
    };
    // Newest first; skips are not doses.
    List<Log> DoseLogs(Patient p, int? protocolId = null) => db.Logs.Where(l => l.PatientId == p.Id && l.SkipReasonId == null && (protocolId == null || l.ProtocolId == protocolId))
        .OrderByDescending(l => l.DosingTime).ThenByDescending(l => l.Id).ToList();
    object LastDose(Patient p, Log l)
    {
        var pp = p.Protocols.Find(x => x.ProtocolId == l?.ProtocolId);
        return new
        {
            dosingTime = l?.DosingTime ?? 0, manualDoseEntry = l?.Manual, protocolDoseNumber = l?.DoseNumber ?? 0,
            patientProtocol = pp == null ? null : new { observationTimeInMins = pp.ObsTime, protocolId = pp.ProtocolId, protocolDoseNumber = pp.DoseNumber },
            protocolDose = Rows(l?.ProtocolId, l?.DoseNumber),
        };
    }
    object LastOfProtocol(Patient p, int protocolId, Log l) => new
    {
        id = l?.Id ?? 0, dosingTime = l?.DosingTime ?? 0, createdAt = l?.CreatedAt ?? 0, updatedAt = l?.UpdatedAt ?? 0, protocolId,
        protocolDoseNumber = l?.DoseNumber ?? 0,
        patientProtocol = new { protocolId, protocolDoseNumber = p.Protocols.Find(x => x.ProtocolId == protocolId)?.DoseNumber ?? 0 },
        protocolDose = Rows(l?.ProtocolId, l?.DoseNumber),
    };

    void SetProtocol(Patient p, JsonObject b, bool confirmed)
    {
        var pr = Proto(Int(b["protocolId"])) ?? throw Bad("Unknown protocol.");
        // The practice may leave the dose, frequency and observation time to the patient, whose confirm needs all three.
        int? Opt(string k) => confirmed ? Need(Int(b[k]), k) : Int(b[k]);
        var dn = Opt("protocolDoseNumber");
        if (dn != null && DosesOf(pr.Id, dn).Count == 0) throw Bad($"Dose {dn} is not part of {pr.Name}.");
        var f = Opt("doseFrequencyId");
        if (f != null && !seed.DosingFrequencies.Any(x => x.Id == f)) throw Bad("Unknown dosing frequency.");
        var o = Opt("observationTimeInMins");
        if (o != null && !seed.ObservationTimeInMins.Contains(o.Value)) throw Bad("Unknown observation time.");
        var pp = new PProto { ProtocolId = pr.Id, DoseNumber = dn, FrequencyId = f, ObsTime = o, Confirmed = confirmed };
        var i = p.Protocols.FindIndex(x => x.ProtocolId == pr.Id);
        if (i < 0) p.Protocols.Add(pp); else p.Protocols[i] = pp;
        p.UpdatedAt = Now;
    }
    Log NewLog(Patient p, JsonObject b, string timeKey)
    {
        var t = Need(Long(b[timeKey]), timeKey);
        if (t > Now) throw Bad("The dosing time cannot be in the future.");
        var pid = Int(b["protocolId"]);
        if (pid != null && !p.Protocols.Any(x => x.ProtocolId == pid)) throw Bad("This protocol is not assigned to the patient.");
        var l = new Log { Id = db.NextId++, PatientId = p.Id, DosingTime = t, ProtocolId = pid, CreatedAt = Now, UpdatedAt = Now };
        db.Logs.Add(l);
        return l; // a later failure of the request drops it again (see On)
    }

    const string V = "/dev/api/v1/";
    void On(WebApplication app, string method, string path, Func<Req, object> f, bool auth = true) =>
        app.MapMethods(path.StartsWith('/') ? path : V + path, [method], async (HttpContext h) =>
        {
            var text = await new StreamReader(h.Request.Body).ReadToEndAsync();
            JsonNode body;
            try { body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
            catch (JsonException) { return Fail(400, "The request body is not valid JSON."); }
            lock (gate)
            {
                User u = null;
                if (auth && (u = Authorize(h)) == null) return Unauthorized;
                try
                {
                    var r = f(new Req(h, u, body as JsonObject ?? new JsonObject()));
                    Save();
                    // Serialized under the lock: a reply may read the data lazily while another request changes it.
                    return r as IResult ?? Results.Text(JsonSerializer.Serialize(r, J), "application/json");
                }
                catch (Exception e)
                {
                    db = JsonSerializer.Deserialize<Db>(snapshot, J); // a failed request changes nothing
                    if (e is ApiError a) return Fail(a.Status, a.Message);
                    throw;
                }
            }
        });

    public void Map(WebApplication app)
    {
        db = File.Exists(dataFile) ? JsonSerializer.Deserialize<Db>(File.ReadAllText(dataFile), J) : new Db();
        snapshot = JsonSerializer.Serialize(db, J);
        app.Use(async (c, next) =>
        {
            try { await next(); }
            catch (Exception e) when (!c.Response.HasStarted) { c.Response.StatusCode = 500; await c.Response.WriteAsJsonAsync(new { errors = new[] { new { message = e.Message } } }); }
        });
        app.UseStatusCodePages(async c =>
        {
            c.HttpContext.Response.ContentType = "application/json";
            await c.HttpContext.Response.WriteAsync(JsonSerializer.Serialize(new { errors = new[] { new { message = c.HttpContext.Response.StatusCode == 404 ? "Not found." : "Request failed." } } }));
        });

        // ---- User
        On(app, "POST", "user/signup", r =>
        {
            var b = r.B;
            var email = Need(Str(b["emailId"]), "emailId");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Bad("Please enter a valid email address.");
            if (ByEmail(email) != null) throw Bad("An account with this email already exists.");
            var u = new User { Id = db.NextId++, EmailId = email, FirstName = Need(Str(b["firstName"]), "firstName"), LastName = Need(Str(b["lastName"]), "lastName") };
            CheckPassword(Str(b["password"]), Str(b["confirmPassword"]));
            u.Password = Hash(Str(b["password"]));
            db.Users.Add(u);
            return new { message = "Your account has been created. Please accept the terms of use and sign in." };
        }, auth: false);
        On(app, "POST", "user/login", r =>
        {
            var u = ByEmail(Str(r.B["emailId"]));
            if (u == null || !Verify(u.Password, Str(r.B["password"]))) throw Bad("Invalid email or password.");
            var device = Str(r.B["deviceToken"]);
            if (!string.IsNullOrEmpty(device) && !u.Devices.Contains(device)) u.Devices.Add(device);
            var t = u.Terms ? Issue(u) : null;
            return new { accessToken = t?.Access, refreshToken = t?.Refresh, user = new { u.Id, u.EmailId, u.FirstName, u.LastName, isTermsOfUseVerified = u.Terms } };
        }, auth: false);
        On(app, "POST", "user/refresh-access-token", r =>
        {
            var rt = Str(r.B["refreshToken"]);
            var t = db.Tokens.Find(x => x.Refresh == rt && !string.IsNullOrEmpty(rt));
            if (t == null) return Unauthorized;
            db.Tokens.Remove(t);
            db.Tokens.RemoveAll(x => x.Expires < Now - 30L * 86_400_000);
            var n = Issue(db.Users.Find(u => u.Id == t.UserId));
            return new { accessToken = n.Access, refreshToken = n.Refresh };
        }, auth: false);
        On(app, "POST", "user/change-password", r =>
        {
            if (!Verify(r.U.Password, Str(r.B["oldPassword"]))) throw Bad("The old password is incorrect.");
            CheckPassword(Str(r.B["newPassword"]), Str(r.B["confirmPassword"]));
            r.U.Password = Hash(Str(r.B["newPassword"]));
            r.U.ResetToken = null; r.U.ResetExpiry = null;
            return new { message = "Your password has been changed.", user = new { passwordResetToken = r.U.ResetToken, passwordResetTokenExpiryTime = r.U.ResetExpiry } };
        });
        On(app, "POST", "user/forgot-password", r =>
        {
            var u = ByEmail(Need(Str(r.B["emailId"]), "emailId")) ?? throw Bad("No account found with this email address.");
            u.ResetToken = Rand(); u.ResetExpiry = Now + 3_600_000;
            return new { message = $"Instructions to reset your password have been sent to {u.EmailId}." };
        }, auth: false);
        On(app, "PUT", "user/verify-terms-of-use", r =>
        {
            var u = ByEmail(Need(Str(r.B["emailId"]), "emailId")) ?? throw NotFound("No account found with this email address.");
            u.Terms = true;
            return new { message = "Terms of use accepted." };
        }, auth: false);
        On(app, "GET", "user/check-update", r =>
        {
            var q = r.H.Request.Query;
            var os = q["osType"].ToString().ToLowerInvariant();
            if (!seed.MinimumVersions.TryGetValue(os, out var min)) throw Bad("Unknown osType.");
            var v = Need(q["version"].ToString(), "version");
            return new { updateRequired = Ver(v).Zip(Ver(min)).Select(x => x.First.CompareTo(x.Second)).FirstOrDefault(c => c != 0) < 0 };
        });
        On(app, "GET", "user/read-notifactions", r =>
        {
            var unread = db.Notices.Where(n => n.UserId == r.U.Id && !n.Read).ToList();
            unread.ForEach(n => n.Read = true);
            return new { message = "Notifications marked as read.", count = unread.Count };
        });
        On(app, "POST", "user/remove-device-token", r =>
        {
            r.U.Devices.Remove(Str(r.B["deviceToken"]) ?? "");
            return new { message = "Device token removed." };
        });
        On(app, "GET", "user/get-notification-setting/{patientId}", r =>
        {
            var n = Pat(r, r.R("patientId")).Notif ?? new NotifSet();
            return new { notificationSetting = new { id = n.Id, userId = r.U.Id, n.IsActive, n.DoseReminder, n.FirstDoseTime, n.SecondDoseTime, n.ThirdDoseTime, n.MissedDoseAlert, n.AlertAfterDosageMissed, n.ObservationTimer, n.CreatedAt, n.UpdatedAt } };
        });
        On(app, "POST", "user/set-notification-setting/{patientId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            var n = p.Notif ??= new NotifSet { Id = db.NextId++, CreatedAt = Now };
            var b = r.B;
            n.IsActive = Bool(b["isActive"]) ?? n.IsActive; n.DoseReminder = Bool(b["doseReminder"]) ?? n.DoseReminder;
            n.MissedDoseAlert = Bool(b["missedDoseAlert"]) ?? n.MissedDoseAlert; n.ObservationTimer = Bool(b["observationTimer"]) ?? n.ObservationTimer;
            if (b.ContainsKey("firstDoseTime")) n.FirstDoseTime = Str(b["firstDoseTime"]);
            if (b.ContainsKey("secondDoseTime")) n.SecondDoseTime = Str(b["secondDoseTime"]);
            if (b.ContainsKey("thirdDoseTime")) n.ThirdDoseTime = Str(b["thirdDoseTime"]);
            if (b.ContainsKey("alertAfterDosageMissed")) n.AlertAfterDosageMissed = Str(b["alertAfterDosageMissed"]);
            n.UpdatedAt = Now;
            return new { message = "Notification settings saved." };
        });

        // ---- Patients
        On(app, "GET", "patient/list", r =>
            Page(db.Patients.Where(p => p.UserId == r.U.Id).OrderBy(p => p.Id).ToList(), r.H.Request.Query["page"], p => PatientJson(p, r.Base)));
        On(app, "POST", "patient/add", r =>
        {
            var p = new Patient { Id = db.NextId++, UserId = r.U.Id, CreatedAt = Now };
            Fill(p, r.B);
            db.Patients.Add(p);
            return new { message = "Patient added successfully.", patient = PatientJson(p, r.Base) };
        });
        On(app, "PATCH", "patient/toggle-status/{id}", r =>
        {
            var p = Pat(r, r.R("id"));
            p.IsActive = Need(Bool(r.B["isActive"]), "isActive"); p.UpdatedAt = Now;
            return new { message = p.IsActive ? "Patient activated." : "Patient deactivated." };
        });
        On(app, "PATCH", "patient/update/{id}", r =>
        {
            Fill(Pat(r, r.R("id")), r.B);
            return new { message = "Patient updated successfully." };
        });
        On(app, "POST", "patient/image/get-upload-url", r =>
        {
            var mime = Need(Str(r.B["mimeType"]), "mimeType");
            var ext = Path.GetExtension(Need(Str(r.B["fileName"]), "fileName"));
            var path = $"/patient-images/{r.U.Id}/{Rand(8)}{(ext.Length > 1 ? ext.ToLowerInvariant() : "." + mime.Split('/').Last())}";
            var sig = Rand();
            db.Uploads[path] = new Upload { UserId = r.U.Id, Mime = mime, Signature = sig };
            return new { uploadURL = $"{r.Base}{path}?signature={sig}", uploadPath = path, fileName = Path.GetFileName(path) };
        });
        app.MapPut("/patient-images/{**rest}", async (HttpContext h, string rest) =>
        {
            var path = "/patient-images/" + rest;
            var ms = new MemoryStream();
            await h.Request.Body.CopyToAsync(ms);
            lock (gate)
            {
                if (!db.Uploads.TryGetValue(path, out var up) || up.Signature != h.Request.Query["signature"]) return Fail(403, "The upload link is not valid.");
                var file = Path.Combine(imgDir, rest);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, ms.ToArray());
                up.Done = true;
                Save();
                return Results.Ok();
            }
        });
        app.MapGet("/patient-images/{**rest}", (string rest) =>
        {
            lock (gate)
                return db.Uploads.TryGetValue("/patient-images/" + rest, out var up) && up.Done
                    ? Results.File(File.ReadAllBytes(Path.Combine(imgDir, rest)), up.Mime) : Fail(404, "Image not found.");
        });
        On(app, "POST", "patient/image/attach-uploaded-image", r =>
        {
            var p = Pat(r, Str(r.B["patientId"]));
            var path = Need(Str(r.B["uploadPath"]), "uploadPath");
            if (!db.Uploads.TryGetValue(path, out var up) || up.UserId != r.U.Id || !up.Done) throw Bad("The image has not been uploaded.");
            p.Image = path; p.UpdatedAt = Now;
            return new { message = "Patient image updated." };
        });

        // ---- Practices and emergency plans
        On(app, "GET", "practice/list", r => new { data = seed.Practices });
        On(app, "POST", "patient/assign-practice/{id}", r =>
        {
            var p = Pat(r, r.R("id"));
            var pr = PracticeOf(Int(r.B["practiceId"])) ?? throw Bad("Please choose a practice.");
            p.Protocols.RemoveAll(x => Proto(x.ProtocolId).PracticeId != pr.Id);
            p.PracticeId = pr.Id; p.PalforziaOnly = Bool(r.B["isPalforziaOnlySelection"]) ?? false; p.Verified = false; p.UpdatedAt = Now;
            return new { message = $"{pr.Name} has been chosen. The practice will verify the patient." };
        });
        On(app, "GET", "patient/get-assigned-practice/{id}", r =>
        {
            var p = Pat(r, r.R("id"));
            return p.PracticeId == null ? new { }
                : new { patientPracticeInfo = new { practiceId = p.PracticeId, isPalforziaOnlySelection = p.PalforziaOnly, practice = PracticeOf(p.PracticeId) } };
        });
        On(app, "GET", "emergency-plan/list/{practiceId?}", r => Page(seed.EmergencyPlans, r.H.Request.Query["page"], c => new
        {
            c.Id, c.Name, isActive = true, createdAt = SeedTime, updatedAt = SeedTime,
            dosage = c.Dosage.Select(d => new { d.Id, d.Name, isActive = true, emergencyPlanId = c.Id, createdAt = SeedTime, updatedAt = SeedTime }),
        }));
        On(app, "GET", "patient/get-emergency-plan/{id}/{practiceId}", r =>
        {
            var p = Pat(r, r.R("id"));
            return new { patientEmergencyPlans = p.PlanPracticeId?.ToString() == r.R("practiceId") ? p.Plan : [] };
        });
        On(app, "POST", "patient/set-emergency-plan/{id}", r =>
        {
            var p = Pat(r, r.R("id"));
            var pr = PracticeOf(Int(r.B["practiceId"])) ?? throw Bad("Please choose a practice first.");
            if (r.B["emergencyPlan"] is not JsonArray items || items.Count == 0) throw Bad("emergencyPlan is required.");
            var plan = items.Select(i => new PlanItem { EmergencyPlanId = Need(Int(i?["emergencyPlanId"]), "emergencyPlanId"), EmergencyPlanDoseId = Need(Int(i?["emergencyPlanDoseId"]), "emergencyPlanDoseId") }).ToList();
            plan.ForEach(i => PlanDose(i.EmergencyPlanId, i.EmergencyPlanDoseId));
            p.Plan = plan; p.PlanPracticeId = pr.Id; p.PlanVerified = p.PalforziaOnly; p.UpdatedAt = Now;
            return new { message = p.PlanVerified ? "Emergency action plan saved." : "Emergency action plan saved. The practice will verify it." };
        });

        // ---- Dose history
        On(app, "GET", "patient/patient-dose-history/{patientId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            return new { doseHistory = db.Logs.Where(l => l.PatientId == p.Id).OrderByDescending(l => l.DosingTime).ThenByDescending(l => l.Id).Select(History) };
        });
        On(app, "DELETE", "patient/patient-dose-history-delete/{doseLogId}", r =>
        {
            db.Logs.Remove(LogOf(r, r.R("doseLogId")));
            return new { message = "The dose log and its reactions were deleted." };
        });
        On(app, "PATCH", "patient/patient-dose-history-comment-update", r =>
        {
            var l = LogOf(r, r.B["doseLogId"]);
            l.Comment = Str(r.B["comment"]); l.UpdatedAt = Now;
            return new { message = "Comment saved.", updatedDoseLog = History(l) };
        });

        // ---- Protocols
        On(app, "GET", "protocol/get-patient-protocols/{patientId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            return new
            {
                patientProtocols = p.Protocols.Select(x => new
                {
                    patientId = p.Id, protocolDoseNumber = x.DoseNumber, doseFrequencyId = x.FrequencyId, observationTimeInMins = x.ObsTime,
                    isConfirmedByPatient = x.Confirmed, protocol = ProtoJson(Proto(x.ProtocolId)), selectedDosage = Rows(x.ProtocolId, x.DoseNumber),
                }),
            };
        });
        On(app, "GET", "protocol/get-protocol-dosage/{protocolId}", r =>
        {
            var pr = Proto(Int(r.R("protocolId"))) ?? throw NotFound("Protocol not found.");
            return new { protocol = new { pr.Id, pr.Name, pr.PracticeId, pr.Type, dosage = Rows(pr.Id, null, pr.Dosage) } };
        });
        On(app, "GET", "protocol/get-dosing-frequencies", r => new { dosingFrequencies = seed.DosingFrequencies });
        On(app, "GET", "protocol/get-observation-times", r => new { observationTimeInMins = seed.ObservationTimeInMins });
        On(app, "POST", "protocol/set-patient-protocol/{patientId}", r =>
        {
            SetProtocol(Pat(r, r.R("patientId")), r.B, Bool(r.B["isConfirmedByPatient"]) ?? false);
            return new { message = "Protocol saved successfully." };
        });

        // ---- Dosing
        On(app, "GET", "dose-logging/get-last-logged-dose/{patientId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            var logs = DoseLogs(p);
            var last = LastDose(p, logs.FirstOrDefault(l => l.Manual == null));
            return logs.FirstOrDefault()?.Manual == null ? new { lastLoggedDose = last }
                : new { lastLoggedDose = last, lastManualDose = LastDose(p, logs[0]) };
        });
        On(app, "GET", "dose-logging/get-last-logged-dose-of-protocol/{patientId}/{protocolId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            var pid = Need(Int(r.R("protocolId")), "protocolId");
            var logs = DoseLogs(p, pid);
            // The app looks for lastLoggedNonManualDose inside lastLoggedDose.
            var last = JsonSerializer.SerializeToNode(LastOfProtocol(p, pid, logs.FirstOrDefault()), J).AsObject();
            if (logs.FirstOrDefault()?.Manual != null)
                last["lastLoggedNonManualDose"] = JsonSerializer.SerializeToNode(LastOfProtocol(p, pid, logs.FirstOrDefault(l => l.Manual == null)), J);
            return new { lastLoggedDose = last };
        });
        On(app, "PUT", "dose-logging/log-dose", r =>
        {
            var p = Pat(r, Str(r.B["patientId"]));
            var manual = string.IsNullOrWhiteSpace(Str(r.B["manualDoseEntry"])) ? null : Str(r.B["manualDoseEntry"]).Trim();
            var dn = manual == null ? Need(Int(r.B["protocolDoseNumber"]), "protocolDoseNumber") : (int?)null;
            var l = NewLog(p, r.B, "dosingTime");
            if (manual == null && DosesOf(Need(l.ProtocolId, "protocolId"), dn).Count == 0) throw Bad($"Dose {dn} is not part of {Proto(l.ProtocolId).Name}.");
            l.DoseNumber = dn; l.Manual = manual; l.Questions = r.B["ptPreDoseQuestions"]?.DeepClone();
            return new { message = "Dose logged successfully.", loggedDose = new { l.Id, l.PatientId, l.DosingTime } };
        });
        On(app, "PUT", "dose-logging/skip-dose", r =>
        {
            var p = Pat(r, Str(r.B["patientId"]));
            var reason = Need(Int(r.B["skipDoseReasonId"]), "skipDoseReasonId");
            if (reason == 1 || !seed.DoseOptions.Any(o => o.Id == reason)) throw Bad("Please choose a reason for skipping the dose.");
            var l = NewLog(p, r.B, "dosingTime");
            l.SkipReasonId = reason;
            return new { message = "The skipped dose was logged.", loggedDose = new { l.Id, l.PatientId, l.DosingTime } };
        });
        On(app, "GET", "dose-logging/all-options", r => new { options = seed.DoseOptions });
        On(app, "GET", "dosing-rule/get-dosing-condition-rule-list/{practiceId}", r =>
        {
            var pr = PracticeOf(Int(r.R("practiceId"))) ?? throw NotFound("Practice not found.");
            return Results.Json(seed.DosingConditions.Select(c => new
            {
                dosingCondition = c,
                selectedRules = seed.DosingRules.Where(x => x.PracticeId == pr.Id && x.ConditionId == c.Id).Select(x => new { x.Id, x.RuleNumber, x.Description }).First(),
            }), J);
        });
        On(app, "GET", "dosing-treatments/get-symptoms/{patientId}", r =>
        {
            var p = Pat(r, r.R("patientId"));
            return new
            {
                symptoms = seed.Symptoms.Select(s => new
                {
                    s.Id, s.Name,
                    treatments = p.Plan.Where(i => s.EmergencyPlanIds.Contains(i.EmergencyPlanId)).Select(i => PlanDose(i.EmergencyPlanId, i.EmergencyPlanDoseId))
                        .Where(x => x.dose.Name != "NONE")
                        .Select(x => new { treatmentId = x.dose.Id, name = $"{x.cat.Name} {x.dose.Name}", emergencyPlanId = x.cat.Id, emergencyPlanDoseId = x.dose.Id }),
                }),
            };
        });
        On(app, "POST", "dose-logging/log-reaction", r =>
        {
            var p = Pat(r, Str(r.B["patientId"]));
            var time = Need(Long(r.B["reactionTime"]), "reactionTime");
            if (r.B["symptoms"] is not JsonArray items || items.Count == 0) throw Bad("Please choose at least one symptom.");
            var reactions = items.Select(i =>
            {
                var s = seed.Symptoms.Find(x => x.Id == Int(i?["id"])) ?? throw Bad("Unknown symptom.");
                return new Reaction { SymptomId = s.Id, Symptom = s.Name, ReactionType = Str(i["reactionType"]), Time = time };
            }).ToList();
            Log l;
            if (Int(r.B["doseLogId"]) is int id) l = db.Logs.Find(x => x.Id == id && x.PatientId == p.Id) ?? throw NotFound("Dose log not found.");
            else
            {
                l = NewLog(p, r.B, "reactionTime");
                l.Manual = "Standalone Reaction";
            }
            l.Reactions.AddRange(reactions); l.UpdatedAt = Now;
            return new { message = "Reaction logged.", doseLogId = l.Id };
        });
        On(app, "POST", "dosing-treatments/add-given-treatment", r =>
        {
            var l = LogOf(r, r.B["doseLogId"]);
            var time = Need(Long(r.B["treatmentTime"]), "treatmentTime");
            foreach (var item in r.B["treatmentArray"] as JsonArray ?? throw Bad("treatmentArray is required."))
            {
                var names = (item?["treatmentsGiven"] as JsonArray ?? new JsonArray()).Where(t => Int(t?["emergencyPlanDoseId"]) != null)
                    .Select(t => PlanDose(Int(t["emergencyPlanId"]), Int(t["emergencyPlanDoseId"]))).Select(x => $"{x.cat.Name} {x.dose.Name}").ToList();
                foreach (var x in l.Reactions.Where(x => x.SymptomId == Int(item?["dosingConditionId"])))
                {
                    x.TreatTime = time; x.Treatment = names.Count > 0 ? string.Join(", ", names) : "None";
                    if (Str(item["reactionType"]) is string t && t != "0") x.ReactionType = t;
                }
            }
            l.UpdatedAt = Now;
            return new { message = "Treatment saved." };
        });

        // ---- Practice side (the allergist's portal; no app caller)
        On(app, "POST", "/practice-admin/verify-patient/{patientId}", r =>
        {
            var p = AnyPat(r);
            if (p.PracticeId == null) throw Bad("The patient has not chosen a practice.");
            p.Verified = true; p.UpdatedAt = Now;
            Notify(p.UserId, $"{p.FirstName} has been verified by {PracticeOf(p.PracticeId).Name}.");
            return new { message = "Patient verified." };
        }, auth: false);
        On(app, "POST", "/practice-admin/assign-protocol/{patientId}", r =>
        {
            var p = AnyPat(r);
            if (Proto(Int(r.B["protocolId"])) is Protocol pr && pr.PracticeId != p.PracticeId) throw Bad("The protocol belongs to another practice.");
            SetProtocol(p, r.B, false);
            Notify(p.UserId, $"A protocol has been assigned to {p.FirstName}.");
            return new { message = "Protocol assigned." };
        }, auth: false);
        On(app, "POST", "/practice-admin/verify-emergency-plan/{patientId}", r =>
        {
            var p = AnyPat(r);
            if (p.PlanPracticeId == null || p.PlanPracticeId != p.PracticeId) throw Bad("The patient has no emergency plan for this practice.");
            p.PlanVerified = true; p.UpdatedAt = Now;
            Notify(p.UserId, $"{p.FirstName}'s emergency action plan has been verified.");
            return new { message = "Emergency plan verified." };
        }, auth: false);
    }
}

// ---- Stored data (the JSON file) and the seed
class Db
{
    public int NextId = 1;
    public List<User> Users = [];
    public List<Token> Tokens = [];
    public List<Patient> Patients = [];
    public List<Log> Logs = [];
    public List<Notice> Notices = [];
    public Dictionary<string, Upload> Uploads = [];
}
class User { public int Id; public string EmailId, FirstName, LastName, Password, ResetToken; public long? ResetExpiry; public bool Terms; public List<string> Devices = []; }
class Token { public string Access, Refresh; public int UserId; public long Expires; }
class Upload { public int UserId; public string Mime, Signature; public bool Done; }
class Notice { public int UserId; public string Text; public bool Read; public long CreatedAt; }
class PProto { public int ProtocolId; public int? DoseNumber, FrequencyId, ObsTime; public bool Confirmed; }
class PlanItem { public int EmergencyPlanId, EmergencyPlanDoseId; }
class NotifSet
{
    public int? Id; public bool IsActive = true, DoseReminder, MissedDoseAlert, ObservationTimer;
    public string FirstDoseTime, SecondDoseTime, ThirdDoseTime, AlertAfterDosageMissed; public long? CreatedAt, UpdatedAt;
}
class Patient
{
    public int Id, UserId; public bool IsActive = true, Verified, PlanVerified, PalforziaOnly;
    public string FirstName, LastName, Aka, Gender, Height, Weight, Image; public long? Dob; public long CreatedAt, UpdatedAt;
    public int? PracticeId, PlanPracticeId; public List<PlanItem> Plan = []; public List<PProto> Protocols = []; public NotifSet Notif;
}
class Reaction { public int SymptomId; public string Symptom, ReactionType, Treatment; public long Time; public long? TreatTime; }
class Log
{
    public int Id, PatientId; public int? ProtocolId, DoseNumber, SkipReasonId; public long DosingTime, CreatedAt, UpdatedAt;
    public string Manual, Comment; public JsonNode Questions; public List<Reaction> Reactions = [];
}

class Practice { public int Id; public string Name, Phone, EmergencyNumber, Address; }
class Dose { public int Id, DoseNumber; public string DoseIdentifier, DoseFormulation, Quantity, DoseUnit; }
class Protocol { public int Id, PracticeId; public string Name, Type; public bool AllowEdit, IsActive = true; public long CreatedAt, UpdatedAt; public List<Dose> Dosage; }
class Freq { public int Id, Frequency; public string TimeUnit; }
class Named { public int Id; public string Name; }
class EPlan { public int Id; public string Name; public List<Named> Dosage; }
class Condition { public int Id; public string ConditionName; }
class Rule { public int Id, PracticeId, ConditionId; public string RuleNumber, Description; }
class Option { public int Id; public string Title; }
class Symptom { public int Id; public string Name; public List<int> EmergencyPlanIds; }
class Seed
{
    public List<Practice> Practices; public List<Protocol> Protocols; public List<Freq> DosingFrequencies; public List<int> ObservationTimeInMins;
    public List<EPlan> EmergencyPlans; public List<Condition> DosingConditions; public List<Rule> DosingRules; public List<Option> DoseOptions;
    public List<Symptom> Symptoms; public Dictionary<string, string> MinimumVersions;
}
