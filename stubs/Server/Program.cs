// Stands in for the maker's web API: ApiService's ApiRoute routes under /app/, the WebApi/ clients' routes at the root; data kept in memory.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddRequestDecompression();
var app = builder.Build();
app.UseRequestDecompression();
var d = new Db();
string[] paid = { "3d_points", "Developer", "Bravodex Plus" };

void Map(string verb, string path, Func<JsonObject, HttpRequest, IResult> f) => app.MapMethods(path, new[] { verb }, async (HttpRequest r) =>
{
    JsonObject b;
    try { b = await JsonNode.ParseAsync(r.Body) as JsonObject ?? new(); } catch (JsonException) { b = new(); }
    foreach (var q in r.Query) b[q.Key] ??= q.Value.ToString();
    foreach (var v in r.RouteValues) b[v.Key] ??= v.Value?.ToString();
    lock (d) return f(b, r);
});
string S(JsonObject b, string k) => b[k]?.ToString();
int I(JsonObject b, string k) => int.TryParse(S(b, k), out var i) ? i : 0;
IResult Env(int status, object result = null, string warning = null, int code = 200) => Results.Json(new { status, warning, result }, statusCode: code);
IResult Err(int code, string error, string description = null) => Results.Json(new { error, error_description = description ?? error }, statusCode: code);
IResult Ok() => Results.Json(new { });
object User(Account a) => new { id = a.Id, is_verified = a.Verified, name = a.Name, email = a.Email };
object Reg(Account a) => new { id = a.Id, email = a.Email, name = a.Name, address = a.Address, mobile = a.Mobile, country = a.Country, language = a.Language, created_at = a.Created, updated_at = a.Created, is_verified = a.Verified, platform = a.Platform, isSuperUser = false };
object Mod(Module m) => new { id = m.Id, serial_no = m.Serial, model_id = m.ModelId, state_id = 1, created_at = m.Created, updated_at = m.Updated, mac_address = m.Mac, passed_all_validation = true, was_tested = true, needs_updating = 0, is_blocked = false };
object Dev(Module m) => new { deviceId = m.Id, serial = m.Serial, mac_address = m.Mac, deviceName = m.Name, modelId = m.ModelId, userId = m.OwnerId ?? 0, lastRegisteredDate = m.Registered, lastReleaseDate = m.Released, blocked = false };
object Feat(Grant g) => new { feature_name = g.Feature, valid_until = g.ValidUntil, free_trial = g.FreeTrial, module_id = g.ModuleId };
Account Find(string email) => d.Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
Account SignIn(string email, string password) => Find(email) is { } a && a.Password == password ? a : null;
Account Get(int id) => d.Accounts.FirstOrDefault(a => a.Id == id);
(Account, string) Register(string email, string password, string name, string address, string mobile, string country, string language, string platform)
{
    if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrEmpty(password)) return (null, "Email and password are required");
    if (Find(email) != null) return (null, "Email already in use");
    var a = new Account { Id = ++d.Ids, Email = email.Trim().ToLowerInvariant(), Password = password, Name = name, Address = address, Mobile = mobile, Country = country, Language = language, Platform = platform, Verified = true, Created = DateTime.UtcNow };
    d.Accounts.Add(a);
    return (a, null);
}
void Delete(Account a)
{
    d.Accounts.Remove(a);
    d.Grants.RemoveAll(g => g.UserId == a.Id);
    foreach (var s in d.Sessions.Values.Where(s => s.UserId == a.Id).ToList()) d.Sessions.Remove(s.Id);
    foreach (var m in d.Modules.Where(m => m.OwnerId == a.Id)) Release(m);
}
void Release(Module m) { m.OwnerId = null; m.Password = null; m.Released = m.Updated = DateTime.UtcNow; }
// A serial of a family the app knows is a module the maker built: nine digits (IUserDeviceService: "Nine digit serial number"), or
// "M2" (ASCII of Bravodex Two's SKU id 4D32 in BluetoothConstants) and letters/digits up to the 16-character serial field; MAC and calibration follow from the serial.
Module Lookup(string serial)
{
    var m = d.Modules.FirstOrDefault(m => m.Serial == serial);
    if (m != null || !System.Text.RegularExpressions.Regex.IsMatch(serial ?? "", @"^(\d{9}|M2[0-9A-Z]{1,14})$")) return m;
    var h = SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(serial));
    var r = new Random(BitConverter.ToInt32(h));
    double[][] Cal(double noise) => Enumerable.Range(0, 48).Select(_ => Enumerable.Range(0, 12).Select(k => (k < 9 && k % 4 == 0 ? 1 : 0) + (r.NextDouble() - 0.5) * noise).ToArray()).ToArray();
    m = new Module { Id = ++d.Ids, Serial = serial, Mac = string.Join(":", h.Take(6).Select(x => x.ToString("X2"))), Created = DateTime.UtcNow, Updated = DateTime.UtcNow, CalId = ++d.Ids, Accel = Cal(0.02), Gyro = Cal(0.01) };
    d.Modules.Add(m);
    return m;
}
object Tokens(Session s)
{
    s.Refresh = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    var jwt = new JwtSecurityToken("SolsaVel.Server", "SolsaVel", new[] { new Claim("sub", s.UserId.ToString()), new Claim("sid", s.Id) }, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(60), new SigningCredentials(d.Key, SecurityAlgorithms.HmacSha256));
    return new { accessToken = new JwtSecurityTokenHandler().WriteToken(jwt), refreshToken = s.Refresh };
}
string Bearer(HttpRequest r) => r.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h[7..].Trim() : null;
Session Auth(HttpRequest r)
{
    try
    {
        new JwtSecurityTokenHandler().ValidateToken(Bearer(r), new TokenValidationParameters { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = d.Key, ClockSkew = TimeSpan.Zero }, out var t);
        return d.Sessions.GetValueOrDefault(((JwtSecurityToken)t).Claims.First(c => c.Type == "sid").Value);
    }
    catch (Exception) { return null; }
}
void Authed(string verb, string path, Func<JsonObject, Session, IResult> f) => Map(verb, path, (b, r) => Auth(r) is { } s ? f(b, s) : Err(401, "InvalidToken", "Missing, expired or revoked access token"));

// ApiService routes (ApiRoute attributes on Api/Requests), relative to its base URL ending in /app/.
Map("POST", "/app/login_user", (b, r) =>
{
    var a = SignIn(S(b, "email"), S(b, "password"));
    if (a == null) return Env(0, null, "Wrong email or password");
    return Env(1, new { user = User(a), modules = d.Modules.Where(m => m.OwnerId == a.Id).Select(m => new { module_id = m.Id, mac_address = m.Mac, serial_no = m.Serial, module_name = m.Name }), bravodex_features = d.Grants.Where(g => g.UserId == a.Id).Select(Feat) });
});
Map("POST", "/app/register_user", (b, r) =>
{
    var (a, error) = Register(S(b, "email"), S(b, "password"), S(b, "name"), S(b, "address"), S(b, "mobile"), S(b, "country"), S(b, "language"), S(b, "platform"));
    return a == null ? Env(0, null, error) : Env(1, Reg(a));
});
Map("POST", "/app/delete_end_user", (b, r) =>
{
    var a = SignIn(S(b, "email"), S(b, "password"));
    if (a == null) return Env(0, false, "Wrong email or password");
    Delete(a);
    return Env(0, true);
});
Map("POST", "/app/reset_user_password", (b, r) => Find(S(b, "email")) == null ? Env(0, false, "No account with that email", 404) : Env(1, true));
Map("POST", "/app/resend_verification", (b, r) => Find(S(b, "email")) == null ? Env(0, null, "No account with that email", 404) : Env(1, "Account already verified"));
Map("POST", "/app/get_features_for_user", (b, r) => Env(1, d.Grants.Where(g => g.UserId == I(b, "user_id")).Select(Feat)));
Map("POST", "/app/get_features_for_module", (b, r) => Env(1, d.Grants.Where(g => g.ModuleId == I(b, "module_id")).Select(Feat)));
Map("POST", "/app/can_user_have_feature", (b, r) =>
{
    var f = S(b, "feature");
    var has = Get(I(b, "user_id")) != null && (!paid.Contains(f) || d.Grants.Any(g => g.UserId == I(b, "user_id") && g.Feature == f && g.ValidUntil > DateTime.UtcNow));
    return Results.Json(new { status = 1, warning = (string)null, result = has, user_id = I(b, "user_id"), feature = f });
});
Map("POST", "/app/user_had_free_subscription", (b, r) =>
{
    int uid = I(b, "user_id"), mid = I(b, "module_id");
    var f = S(b, "feature_name");
    if (Get(uid) == null || d.Modules.All(m => m.Id != mid) || string.IsNullOrEmpty(f)) return Env(0, 0, "Unknown user, module or feature");
    if (d.Grants.Any(g => g.UserId == uid && g.ModuleId == mid && g.Feature == f && g.FreeTrial)) return Env(1, -1, "Free trial already used");
    d.Grants.Add(new Grant { UserId = uid, ModuleId = mid, Feature = f, FreeTrial = true, ValidUntil = DateTime.UtcNow.AddDays(14) });
    return Env(1, 1);
});
Map("GET", "/app/subscription_email", (b, r) => Get(I(b, "user_id")) == null ? Env(0, false, "User not found", 404) : Env(1, true, "Subscription not purchased"));
Map("GET", "/app/check_module", (b, r) =>
{
    var m = Lookup(S(b, "serial_no"));
    if (m == null) return Env(0, null, "Module Not in the Database!");
    return m.OwnerId != null && m.OwnerId != I(b, "user_id") ? Env(-1, null, "Module connected to a User") : Env(1, Mod(m));
});
Map("POST", "/app/register_module_for_user", (b, r) =>
{
    int uid = I(b, "user_id");
    var m = Lookup(S(b, "serial_no"));
    if (Get(uid) == null || m == null) return Env(0, null, "Module Not in the Database!");
    if (m.OwnerId != null && m.OwnerId != uid) return Env(-1, null, "Module connected to a User");
    (m.OwnerId, m.Name, m.Password, m.Registered, m.Updated) = (uid, S(b, "module_name"), S(b, "password"), DateTime.UtcNow, DateTime.UtcNow);
    return Env(1, Mod(m));
});
Map("POST", "/app/de_register_module_for_user", (b, r) =>
{
    var m = Lookup(S(b, "serial_no"));
    if (m == null) return Env(0, null, "Module could not be found");
    if (m.OwnerId != I(b, "user_id")) return Env(-1, null, "This was a borrowed module");
    Release(m);
    return Env(1, new { });
});
Map("POST", "/app/change_module_password", (b, r) =>
{
    var m = Lookup(S(b, "serial_no"));
    if (m == null || m.OwnerId != I(b, "user_id")) return Env(0, false, "Module could not be found");
    (m.Password, m.Updated) = (S(b, "password"), DateTime.UtcNow);
    return Env(1, true);
});
Map("POST", "/app/use_module", (b, r) =>
{
    var m = Lookup(S(b, "serial_no"));
    if (m?.OwnerId == null) return Env(0, null, "Module could not be found");
    return m.Password != S(b, "password") ? Env(0, null, "Wrong password for module") : Env(1, Mod(m));
});
// Calibration: accel_data and gyro_data are JSON texts of 48 rows x 12 numbers; row i of each, accel then gyro, is sensor pair i of the transposer's 24.
Map("GET", "/app/return_the_calibration", (b, r) =>
{
    var m = Lookup(S(b, "serial_no"));
    var mac = S(b, "mac_address");
    if (m == null || !string.IsNullOrEmpty(mac) && !string.Equals(mac, m.Mac, StringComparison.OrdinalIgnoreCase)) return Env(0, null, "Module could not be found");
    var cal = new { calib_result = "pass", accel_data = JsonSerializer.Serialize(m.Accel), gyro_data = JsonSerializer.Serialize(m.Gyro), module_id = m.Id, picked_up_status = 1, name_of_machine_processing = "stubs/Server", error_message = "", last_time_processed = m.Created, gyro_data_id = m.CalId, acc_data_id = m.CalId, processor_version = "1", id = m.CalId, created_at = m.Created, updated_at = m.Created };
    return Results.Json(new { status = 1, warning = (string)null, result = cal, module = new { module_id = m.Id, serial_no = m.Serial, mac_address = m.Mac } });
});
Map("POST", "/app/module_update_attempt_new", (b, r) =>
{
    var now = DateTime.UtcNow;
    (b["id"], b["datetime_start"], b["created_at"], b["updated_at"], b["success"]) = (d.Attempts.Count + 1, now, now, now, null);
    d.Attempts.Add(b);
    return Env(1, b);
});
Map("GET", "/app/module_update_attempt_update_success/{Id}/{Success}", (b, r) =>
{
    var a = d.Attempts.ElementAtOrDefault(I(b, "Id") - 1);
    if (a == null) return Env(0, null, "Update attempt not found");
    (a["success"], a["datetime_finish"], a["updated_at"]) = (I(b, "Success") != 0, DateTime.UtcNow, DateTime.UtcNow);
    return Env(1, a);
});

// WebApi/ clients: sessions and tokens, account, devices, keep-alive, support.
Map("POST", "/UserSessions", (b, r) =>
{
    if (string.IsNullOrEmpty(S(b, "clientId"))) return Err(400, "InvalidClientId");
    if (S(b, "grantType") != "password") return Err(400, "InvalidGrantType");
    if (string.IsNullOrEmpty(S(b, "deviceId"))) return Err(400, "EmptyClientDeviceId");
    var a = SignIn(S(b, "username"), S(b, "password"));
    if (a == null) return Err(401, "InvalidCredentials", "Wrong email or password");
    foreach (var old in d.Sessions.Values.Where(s => s.UserId == a.Id && s.DeviceId == S(b, "deviceId")).ToList()) d.Sessions.Remove(old.Id);
    var s = new Session { Id = Guid.NewGuid().ToString("N"), UserId = a.Id, DeviceId = S(b, "deviceId") };
    d.Sessions[s.Id] = s;
    var devices = d.Modules.Where(m => m.OwnerId == a.Id).Select(m => new { deviceId = m.Id, serial = m.Serial, deviceName = m.Name, modelId = m.ModelId, userId = a.Id, lastRegisteredDate = m.Registered.ToString("o"), lastReleaseDate = m.Released.ToString("o"), blocked = "false" });
    return Results.Json(new { userId = a.Id.ToString(), name = a.Name, email = a.Email, verified = a.Verified, tokens = Tokens(s), devices });
});
Map("PUT", "/UserSessions", (b, r) => d.Sessions.Values.FirstOrDefault(s => s.Refresh != null && s.Refresh == Bearer(r)) is { } s ? Results.Json(Tokens(s)) : Err(401, "InvalidRefreshToken"));
Authed("DELETE", "/UserSessions/{deviceId}", (b, s) =>
{
    foreach (var x in d.Sessions.Values.Where(x => x.UserId == s.UserId && x.DeviceId == S(b, "deviceId")).ToList()) d.Sessions.Remove(x.Id);
    return Ok();
});
Map("POST", "/Users", (b, r) =>
{
    var (a, error) = Register(S(b, "email"), S(b, "password"), S(b, "name"), S(b, "address"), S(b, "contactNumber"), S(b, "country"), S(b, "language"), S(b, "platform"));
    if (a == null) return Err(Find(S(b, "email")) != null ? 409 : 400, error);
    return Results.Json(new { userId = a.Id, name = a.Name, email = a.Email, address = a.Address, contactNumber = a.Mobile, country = a.Country, language = a.Language, platform = a.Platform, verified = a.Verified });
});
Map("DELETE", "/Users", (b, r) =>
{
    var a = SignIn(S(b, "username"), S(b, "password"));
    if (a == null) return Err(401, "InvalidCredentials", "Wrong email or password");
    Delete(a);
    return Ok();
});
foreach (var path in new[] { "/Users/ResendVerification", "/Users/Verify", "/Users/ResetPassword" })
    Map("POST", path, (b, r) => Find(S(b, "email")) == null ? Err(404, "UserNotFound") : Ok());
Authed("GET", "/KeepAlive", (b, s) => Ok());
Authed("GET", "/Devices", (b, s) =>
{
    var mine = d.Modules.Where(m => m.OwnerId == s.UserId);
    if (S(b, "Name") is { } name) return mine.FirstOrDefault(m => m.Name == name) is { } m ? Results.Json(Dev(m)) : Err(404, "DeviceNotFound");
    if (S(b, "Serial") is not { } serial) return Results.Json(mine.Select(Dev));
    var n = Lookup(serial);
    return n == null || n.OwnerId == null ? Err(404, "DeviceNotFound") : n.OwnerId != s.UserId ? Err(403, "DeviceRegisteredToAnotherUser") : Results.Json(Dev(n));
});
Authed("POST", "/Devices", (b, s) =>
{
    var m = Lookup(S(b, "serial"));
    if (m == null) return Err(404, "DeviceNotFound");
    if (m.OwnerId != null && m.OwnerId != s.UserId) return Err(403, "DeviceRegisteredToAnotherUser");
    (m.OwnerId, m.Name, m.Password, m.Registered, m.Updated) = (s.UserId, S(b, "deviceName"), S(b, "password"), DateTime.UtcNow, DateTime.UtcNow);
    return Results.Json(Dev(m));
});
Authed("DELETE", "/Devices/{serial}", (b, s) =>
{
    var m = Lookup(S(b, "serial"));
    if (m == null || m.OwnerId != s.UserId) return Err(404, "DeviceNotFound");
    Release(m);
    return Ok();
});
app.MapPost("/SupportTickets", async (HttpRequest r) =>
{
    string text;
    int files;
    if (r.HasFormContentType) { var form = await r.ReadFormAsync(); (text, files) = (form["RequestText"], form.Files.Count); }
    else { var b = await JsonNode.ParseAsync(r.Body) as JsonObject ?? new(); (text, files) = (S(b, "RequestText"), (b["Attachments"] as JsonArray)?.Count ?? 0); }
    if (string.IsNullOrWhiteSpace(text)) return Err(400, "EmptyRequestText");
    lock (d) { d.Tickets.Add((text, files)); return Results.Json(new { ticketId = d.Tickets.Count }); }
});
_ = DnsStandIn.Serve(new(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, int.TryParse(app.Configuration["dns-port"] ?? app.Configuration["SOLSAVEL_DNS_PORT"], out var dnsPort) ? dnsPort : 5053)), app.Lifetime.ApplicationStopping);
app.Run();

class Db
{
    public int Ids;
    public readonly SymmetricSecurityKey Key = new(RandomNumberGenerator.GetBytes(32));
    public readonly List<Account> Accounts = new();
    public readonly List<Module> Modules = new();
    public readonly List<Grant> Grants = new();
    public readonly List<JsonObject> Attempts = new();
    public readonly List<(string Text, int Files)> Tickets = new();
    public readonly Dictionary<string, Session> Sessions = new();
}
class Account { public int Id; public string Email, Password, Name, Address, Mobile, Country, Language, Platform; public bool Verified; public DateTime Created; }
class Module { public int Id, ModelId = 1, CalId; public int? OwnerId; public string Serial, Mac, Name, Password; public DateTime Created, Updated, Registered, Released; public double[][] Accel, Gyro; }
class Grant { public int UserId; public int? ModuleId; public string Feature; public bool FreeTrial; public DateTime ValidUntil; }
class Session { public string Id, DeviceId, Refresh; public int UserId; }
