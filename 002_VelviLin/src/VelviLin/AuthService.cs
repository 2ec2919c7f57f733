/*
 * Keeps one process-wide login session against an HTTP API. It gets a JWT either by email and
 * password or by a guest login tied to the hardware id, then writes the token, user and device
 * data to a JSON file and reloads that file on startup. InitializeAsync decides whether to trust
 * the saved session as it is, refresh it online through RefreshSessionAsync, or fall back to
 * offline mode inside a 24-hour grace window. Expiry and other claims are decoded locally from the
 * token payload by GetJwtClaim. Each successful login or refresh ends in SaveToken, which also
 * resets the timestamp that CanWorkOffline measures from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Entities.Account;

namespace VelviLin
{
    /// <summary>
    /// The constructor is private, so every caller reaches the same HttpClient and session state
    /// through Instance.
    /// </summary>
    public sealed class AuthService
    {
        public static AuthService Instance => _instance.Value;
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode runs the factory once, even if Instance is first
        /// read from several threads at the same time.
        /// </summary>
        private static readonly Lazy<AuthService> _instance = new(() => new AuthService());

        /// <summary>
        /// Shared by all requests; RefreshSessionAsync sets its default Authorization header, so
        /// that header is also sent with any later request made through this client.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The path is computed once, when the singleton is built, and is used by both the load and
        /// the save.
        /// </summary>
        private readonly string _tokenPath = AppPaths.UserFile(Resources.ApiStrings.Yb(), null);

        public string JwtToken { get; private set; }
        public string Email { get; private set; }
        /// <summary>
        /// Only means a non-blank token is held; whether the server accepted it is tracked
        /// separately by SessionValidated.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrWhiteSpace(JwtToken);
        public bool IsGuest { get; private set; }
        public bool SessionValidated { get; private set; }
        public UserInfo CurrentUser { get; private set; }
        public int DevicesCount { get; private set; }
        public string CurrentDeviceId { get; private set; }

        // Online / offline (perioada de gratie). Cand nu poate valida sesiunea
        // pentru ca serverul e inaccesibil, utilizatorul poate lucra
        // din cache pana la OfflineGrace.
        public bool IsOffline { get; private set; }
        public static readonly TimeSpan OfflineGrace = TimeSpan.FromHours(24);
        /// <summary>
        /// Taken from the file's SavedAt on load and set to now by each SaveToken; it stays null
        /// until one of those happens, which keeps CanWorkOffline false.
        /// </summary>
        private DateTime? _lastOnlineUtc;
        /// <summary>
        /// Written only by RefreshSessionAsync; it tells "server unreachable" apart from "server
        /// refused", and only the first allows offline mode.
        /// </summary>
        private bool _lastValidationNetworkError;

        // Secretul serverului, citit dintr-un claim al JWT-ului
        public string CacheSecret => GetJwtClaim(JwtToken, Resources.ApiStrings.Ya());

        // Cache-ul documentelor XML: cheia se deriva din secretul sesiunii si din HWID;
        // fara sesiune cache-ul e dezactivat
        internal Caching.XmlDocumentCache DocumentCache => new(CacheSecret, HWIDProvider.GetHardwareId());

        // Momentul expirarii sesiunii, citit din JWT
        public DateTime? TokenExpiresUtc
        {
            get
            {
                // GetJwtClaim returns a numeric claim as raw text, so a value such as 1700000000
                // parses here as Unix seconds; anything unparseable yields null.
                string exp = GetJwtClaim(JwtToken, Resources.ApiStrings.YB());
                return long.TryParse(exp, out long unix)
                    ? DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime
                    : null;
            }
        }

        // Poate functiona offline? Doar daca: exista o sesiune locala neexpirata
        // + a existat o validare online recenta, inca in perioada de gratie.
        public bool CanWorkOffline => IsAuthenticated
            && TokenExpiresUtc.HasValue && TokenExpiresUtc.Value > DateTime.UtcNow
            && _lastOnlineUtc.HasValue
            && (DateTime.UtcNow - _lastOnlineUtc.Value) < OfflineGrace;

        /// <summary>
        /// Re-saving moves SavedAt and _lastOnlineUtc to now, which restarts the grace window; it
        /// is skipped without a token and email because SaveToken writes whatever the properties
        /// hold.
        /// </summary>
        public void MarkOnline()
        {
            IsOffline = false;
            if (IsAuthenticated && !string.IsNullOrEmpty(Email)) SaveToken();
        }

        private AuthService()
        {
            // Fara o adresa valida in tabel, clientul ramane fara adresa si orice cerere esueaza.
            _httpClient = new HttpClient { BaseAddress = Uri.TryCreate(Resources.ApiStrings.YC(), UriKind.Absolute, out Uri api) ? api : null };
        }

        /// <summary>
        /// Shape of the persisted session file; with no naming attributes, System.Text.Json uses
        /// the C# property names as the JSON keys.
        /// </summary>
        private class SavedSession
        {
            public string Email { get; set; } = Resources.ApiStrings.v();
            public string Token { get; set; } = Resources.ApiStrings.v();
            public DateTime SavedAt { get; set; }
            public UserInfo User { get; set; }
            public int DevicesCount { get; set; }
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// The wire field names are fixed by the attributes, independent of the C# property names.
        /// </summary>
        private sealed class LoginRequest
        {
            [JsonPropertyName("email")]
            public string Email { get; set; } = Resources.ApiStrings.v();

            [JsonPropertyName("password")]
            public string Password { get; set; } = Resources.ApiStrings.v();

            [JsonPropertyName("hwid")]
            public string Hwid { get; set; } = Resources.ApiStrings.v();
        }

        private sealed class GuestLoginRequest
        {
            [JsonPropertyName("hwid")]
            public string Hwid { get; set; } = Resources.ApiStrings.v();
        }

        /// <summary>
        /// Returns true only when a saved session can be used. No file, a blank token, a refused
        /// refresh, or a network failure outside the grace window all return false. Exceptions from
        /// reading or deserializing the file are not caught here.
        /// </summary>
        public async Task<bool> InitializeAsync(bool validateWithServer = true)
        {
            if (File.Exists(_tokenPath))
            {
                string json = File.ReadAllText(_tokenPath);
                var auth = JsonSerializer.Deserialize<SavedSession>(json);
                if (auth != null && !string.IsNullOrWhiteSpace(auth.Token))
                {
                    JwtToken = auth.Token;
                    Email = auth.Email;
                    // A guest is recognised by the same email value that LoginGuestAsync stores.
                    IsGuest = auth.Email == Resources.ApiStrings.ayL();
                    CurrentUser = auth.User;
                    DevicesCount = auth.DevicesCount;
                    CurrentDeviceId = auth.DeviceId;
                    // Restores the start of the grace window from the file, so offline mode counts
                    // from the last save rather than from this launch.
                    _lastOnlineUtc = auth.SavedAt;

                    // Returns without setting SessionValidated, so a later ValidateSessionAsync
                    // still goes to the server.
                    if (!validateWithServer)
                    {
                        return true;
                    }

                    // Un singur check online pe zi e suficient. Daca tokenul nu
                    // e aproape de expirare, pornim cu sesiunea locala.
                    if (auth.SavedAt.ToLocalTime().Date == DateTime.Now.Date && !IsTokenNearExpiry(auth.Token))
                    {
                        SessionValidated = true;
                        return true;
                    }

                    if (await RefreshSessionAsync())
                    {
                        SessionValidated = true;
                        return true;
                    }

                    // Online a esuat, dar cache-ul local e intr-o perioada
                    // acceptata — ramane in modul offline (IsOffline = true).
                    if (_lastValidationNetworkError && CanWorkOffline)
                    {
                        SessionValidated = true;
                        IsOffline = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The result is cached once validated. On failure only the in-memory token is cleared, so
        /// IsAuthenticated turns false, while Email and the saved file stay as they are.
        /// </summary>
        public async Task<bool> ValidateSessionAsync()
        {
            if (SessionValidated)
            {
                return IsAuthenticated;
            }

            if (await RefreshSessionAsync())
            {
                SessionValidated = true;
                return true;
            }

            JwtToken = null;
            return false;
        }
        
        /// <summary>
        /// The raw response is returned so the caller can read the status; session state changes
        /// only on a success status. GetProperty throws if the token field is missing from the
        /// body.
        /// </summary>
        public async Task<HttpResponseMessage> LoginAsync(string email, string password)
        {
            var data = new LoginRequest
            {
                Email = email,
                Password = password,
                Hwid = HWIDProvider.GetHardwareId()
            };
            
            string json = JsonSerializer.Serialize(data);
            var content = new StringContent(json, Encoding.UTF8, Resources.ApiStrings.ayN());
            var res = await _httpClient.PostAsync(Resources.ApiStrings.ayn(), content);
            
            if (res.IsSuccessStatusCode)
            {
                var body = await res.Content.ReadAsStringAsync();
                var parsed = JsonDocument.Parse(body);
                JwtToken = parsed.RootElement.GetProperty(Resources.ApiStrings.ayM()).GetString();
                Email = email;
                IsGuest = false;
                SessionValidated = true;
                var root = parsed.RootElement;
                // Accepts the device id as a string or a number (42 becomes "42"); any other JSON
                // kind gives null.
                if (root.TryGetProperty(Resources.ApiStrings.ayO(), out var devId))
                    CurrentDeviceId = devId.ValueKind == JsonValueKind.String ? devId.GetString()
                        : devId.ValueKind == JsonValueKind.Number ? devId.GetInt64().ToString() : null;
                // "3" and 3 both give 3; a string that does not parse, or any other kind, gives 0.
                if (root.TryGetProperty(Resources.ApiStrings.ayo(), out var dc))
                    DevicesCount = dc.ValueKind == JsonValueKind.String && int.TryParse(dc.GetString(), out int dc2) ? dc2
                        : dc.ValueKind == JsonValueKind.Number ? dc.GetInt32() : 0;

                if (root.TryGetProperty(Resources.ApiStrings.ayP(), out var userElement))
                {
                    CurrentUser = ParseUser(userElement);
                }

                // Runs after every field is set, because SaveToken snapshots the current
                // properties.
                SaveToken();
            }

            return res;
        }

        /// <summary>
        /// The guest user is built locally instead of being parsed from the response; only the
        /// token and an optional expiry are read from the body.
        /// </summary>
        public async Task<HttpResponseMessage> LoginGuestAsync()
        {
            string hwid = HWIDProvider.GetHardwareId();
            var data = new GuestLoginRequest { Hwid = hwid };
            string json = JsonSerializer.Serialize(data);
            var content = new StringContent(json, Encoding.UTF8, Resources.ApiStrings.ayN());
            var res = await _httpClient.PostAsync(Resources.ApiStrings.ayp(), content);

            if (res.IsSuccessStatusCode)
            {
                var body = await res.Content.ReadAsStringAsync();
                using var doc = JsonDocument.Parse(body);
                JwtToken = doc.RootElement.GetProperty(Resources.ApiStrings.ayM()).GetString();
                Email = Resources.ApiStrings.ayL();
                IsGuest = true;
                SessionValidated = true;

                // A missing field, a non-string value or an unparseable date leaves the guest
                // expiry null.
                DateTime? guestExpiry = null;
                if (doc.RootElement.TryGetProperty(Resources.ApiStrings.aym(), out var ge) && ge.ValueKind == JsonValueKind.String
                    && DateTime.TryParse(ge.GetString(), out var geParsed))
                {
                    guestExpiry = geParsed;
                }

                // The guest profile has one device entry carrying this machine's hardware id,
                // matching MaxDevices = 1 and DevicesCount = 1.
                CurrentUser = new UserInfo
                {
                    Id = Resources.ApiStrings.Gy(),
                    Email = Resources.ApiStrings.ayL(),
                    MaxDevices = 1,
                    SubscriptionExpires = guestExpiry,
                    Devices = new List<DeviceInfo>
                    {
                        new DeviceInfo
                        {
                            Id = Resources.ApiStrings.Gy(),
                            HWID = hwid,
                            CreatedAt = DateTime.UtcNow
                        }
                    }
                };
                DevicesCount = 1;
                CurrentDeviceId = Resources.ApiStrings.Gy();
                SaveToken();
            }
            return res;
        }

        /// <summary>
        /// Fields absent from the JSON keep the UserInfo defaults, and Devices stays unset unless
        /// an array is present. MaxDevices falls back to 1 when the value is neither a parseable
        /// string nor a number.
        /// </summary>
        private UserInfo ParseUser(JsonElement data)
        {
            var user = new UserInfo();
            if (data.TryGetProperty(Resources.ApiStrings.Yc(), out var id))
                user.Id = id.ValueKind == JsonValueKind.String ? id.GetString()
                        : id.ValueKind == JsonValueKind.Number ? id.GetInt64().ToString() : null;
            if (data.TryGetProperty(Resources.ApiStrings.YD(), out var email))
                user.Email = email.GetString();
            if (data.TryGetProperty(Resources.ApiStrings.Yd(), out var maxDev))
                user.MaxDevices = maxDev.ValueKind == JsonValueKind.String && int.TryParse(maxDev.GetString(), out int md)
                    ? md
                    : maxDev.ValueKind == JsonValueKind.Number ? maxDev.GetInt32() : 1;
            if (data.TryGetProperty(Resources.ApiStrings.YE(), out var expires) && expires.ValueKind == JsonValueKind.String
                && DateTime.TryParse(expires.GetString(), out var parsed))
                user.SubscriptionExpires = parsed;

            if (data.TryGetProperty(Resources.ApiStrings.Ye(), out var devices) && devices.ValueKind == JsonValueKind.Array)
            {
                user.Devices = new List<DeviceInfo>();
                foreach (var dev in devices.EnumerateArray())
                {
                    var d = new DeviceInfo();
                    if (dev.TryGetProperty(Resources.ApiStrings.Yc(), out var devId))
                        d.Id = devId.ValueKind == JsonValueKind.String ? devId.GetString()
                             : devId.ValueKind == JsonValueKind.Number ? devId.GetInt64().ToString() : null;
                    // The hardware id is read from the first key and, only if that key is absent,
                    // from the second.
                    if (dev.TryGetProperty(Resources.ApiStrings.YF(), out var hwidEl))
                        d.HWID = hwidEl.GetString();
                    else if (dev.TryGetProperty(Resources.ApiStrings.Yf(), out var hwidEl2))
                        d.HWID = hwidEl2.GetString();
                    if (dev.TryGetProperty(Resources.ApiStrings.YG(), out var createdEl) && createdEl.ValueKind == JsonValueKind.String
                        && DateTime.TryParse(createdEl.GetString(), out var createdParsed))
                        d.CreatedAt = createdParsed;
                    user.Devices.Add(d);
                }
            }
            return user;
        }


        /// <summary>
        /// Overwrites the whole file each time and restarts the offline grace window as a side
        /// effect.
        /// </summary>
        private void SaveToken()
        {
            _lastOnlineUtc = DateTime.UtcNow;
            var data = new SavedSession
            {
                Email = Email,
                Token = JwtToken,
                SavedAt = DateTime.UtcNow,
                User = CurrentUser,
                DevicesCount = DevicesCount,
                DeviceId = CurrentDeviceId
            };
            File.WriteAllText(_tokenPath, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }



        /// <summary>Apeleaza serverul cu JWT + HWID pentru a reimprospata sesiunea locala.</summary>
        public async Task<bool> RefreshSessionAsync()
        {
            // Reset first so that the flag describes only this call; a blank token returns false
            // without touching the network.
            _lastValidationNetworkError = false;
            if (string.IsNullOrWhiteSpace(JwtToken)) return false;
            try
            {
                // Set on the shared client's default headers rather than on this request, so it
                // replaces any earlier value.
                _httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue(Resources.ApiStrings.yK(), JwtToken);
                string hwid = HWIDProvider.GetHardwareId();
                var request = new HttpRequestMessage(HttpMethod.Get, Resources.ApiStrings.ayl());
                request.Headers.Add(Resources.ApiStrings.yk(), hwid);
                var response = await _httpClient.SendAsync(request);
                // A non-success status returns false with the network flag still false, so
                // InitializeAsync will not enter offline mode.
                if (!response.IsSuccessStatusCode) return false;

                // Any success status counts as a valid session. A body with no usable token, or
                // one that fails to parse, keeps the current token and still returns true.
                try
                {
                    string json = await response.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(json);
                    var root = doc.RootElement;
                    if (root.TryGetProperty(Resources.ApiStrings.ayM(), out var tokenElement)
                        && tokenElement.ValueKind == JsonValueKind.String
                        && !string.IsNullOrWhiteSpace(tokenElement.GetString()))
                    {
                        JwtToken = tokenElement.GetString();
                        // The expiry is taken from whichever of the two field names is present,
                        // and only when a user is already loaded.
                        if (CurrentUser != null &&
                            (root.TryGetProperty(Resources.ApiStrings.YE(), out var prop) || root.TryGetProperty(Resources.ApiStrings.aym(), out prop))
                            && prop.ValueKind == JsonValueKind.String
                            && DateTime.TryParse(prop.GetString(), out var parsed))
                        {
                            CurrentUser.SubscriptionExpires = parsed;
                        }
                        // Persist the rotated token so the next launch doesn't
                        // come up with the original login-time token.
                        if (!string.IsNullOrEmpty(Email)) SaveToken();
                    }
                }
                catch (JsonException) { /* corp invalid — pastrez tokenul existent */ }
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                _lastValidationNetworkError = true;
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Adevarat daca tokenul expira in mai putin de o zi
        /// sau daca expirarea nu poate fi citita.
        /// </summary>
        private static bool IsTokenNearExpiry(string token)
        {
            string exp = GetJwtClaim(token, Resources.ApiStrings.YB());
            return !long.TryParse(exp, out long unix) ||
                DateTimeOffset.FromUnixTimeSeconds(unix) < DateTimeOffset.UtcNow.AddDays(1);
        }

        /// <summary>
        /// Returns null for a blank token, fewer than two segments, bad base64 or JSON, or a
        /// missing claim.
        /// </summary>
        private static string GetJwtClaim(string jwt, string claim)
        {
            if (string.IsNullOrWhiteSpace(jwt)) return null;
            try
            {
                var parts = jwt.Split('.');
                if (parts.Length < 2) return null;
                // Turns the base64url alphabet into standard base64 so that
                // Convert.FromBase64String accepts it.
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                // Pads to a multiple of 4: a length of 10 gets (4 - 2) % 4 = 2 characters, giving
                // 12, and a length of 12 gets none.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using JsonDocument doc = JsonDocument.Parse(Convert.FromBase64String(payload));
                return doc.RootElement.TryGetProperty(claim, out var value)
                    ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText())
                    : null;
            }
            catch { return null; }
        }
    }
}
