/*
 * Wraps a backend HTTP API for a MAUI app, keeping an access token and a refresh token in memory
 * and persisting them, with the user profile, through SecureStorage, which falls back to
 * Preferences. GET, POST, PUT, DELETE and multipart calls all go through GonderAsync, which
 * attaches the bearer token and turns each outcome into an ApiSonuc. On a first 401 it refreshes
 * the tokens once, under a semaphore, and rebuilds the request from its factory. Failures also
 * leave a readable message in SonHata. The base address is resolved from Preferences on every
 * request. OturumuGeriYukleAsync should run at startup, before any request, so stored tokens are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace CYRIVIA.Mobile.Services.Api
{
    /// <summary>
    /// Backend API'si için tip güvenli istemci.
    ///
    /// Özellikler:
    ///   • JWT access + refresh token
    ///   • 401 → otomatik tek seferlik refresh+retry (tüm çağrılar şeffaf)
    ///   • İdempotency-Key başlığı ile yazmalar
    ///   • SecureStorage üzerinden token saklama
    ///   • Sunucu hata metni standartlaştırma ({aciklama})
    ///
    /// Nuget bağımlılığı yok — System.Net.Http.Json + MAUI SecureStorage.
    /// Parse için JsonSerializer + web varsayılanları (camelCase).
    /// </summary>
    public class CyriviaApiClient
    {
        /// <summary>
        /// The client is injected, and its Timeout is overwritten in the constructor.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// These storage keys are used both in SecureStorage and in the Preferences fallback, so
        /// writes, reads and deletes stay symmetric.
        /// </summary>
        private const string AnahtarErisim = "cyrivia_api_access";
        private const string AnahtarYenileme = "cyrivia_api_refresh";
        private const string AnahtarKullanici = "cyrivia_api_kullanici";

        /// <summary>
        /// A null or empty access token means no session; it is read again on every send, so a
        /// refreshed token is picked up by the retry.
        /// </summary>
        private string _erisimTokeni;
        private string _yenilemeTokeni;
        /// <summary>
        /// Count 1 lets only one refresh run at a time.
        /// </summary>
        private readonly SemaphoreSlim _yenilemeKilidi = new(1, 1);

        public CyriviaApiClient(HttpClient http)
        {
            _http = http;
            // Every call is capped at 25 seconds; HttpClient reports an expiry as
            // TaskCanceledException, which AgHatasiMetni turns into the timeout message.
            _http.Timeout = TimeSpan.FromSeconds(25);
        }

        /// <summary>
        /// This only checks that a token is present, not that the server still accepts it.
        /// </summary>
        public bool OturumVar => !string.IsNullOrEmpty(_erisimTokeni);
        public MeDto Ben { get; private set; }
        /// <summary>
        /// Failure paths set this; GirisAsync and GonderAsync clear it at the start of each call.
        /// </summary>
        public string SonHata { get; private set; }

        /// <summary>Uygulama başlangıcında çağır.</summary>
        public async Task OturumuGeriYukleAsync()
        {
            // GuvenliOkuAsync returns null for missing keys, so with nothing stored OturumVar
            // stays false.
            _erisimTokeni = await GuvenliOkuAsync(AnahtarErisim);
            _yenilemeTokeni = await GuvenliOkuAsync(AnahtarYenileme);
            var json = await GuvenliOkuAsync(AnahtarKullanici);
            if (!string.IsNullOrEmpty(json))
            {
                // A stored profile that cannot be parsed leaves Ben null instead of throwing; the
                // tokens are kept.
                try { Ben = JsonSerializer.Deserialize<MeDto>(json, Secenekler); } catch { Ben = null; }
            }
        }

        // ---------------------------------------------------------------
        // Auth akışı
        // ---------------------------------------------------------------
        public async Task<ApiSonuc<bool>> GirisAsync(string kullaniciAdi, string parola, CancellationToken ct = default)
        {
            SonHata = null;
            try
            {
                // The version is capped at 30 characters, e.g. "1.2.3 (45)" passes unchanged and
                // longer strings are cut.
                var surum = AppInfo.Current.VersionString + " (" + AppInfo.Current.BuildString + ")";
                if (surum.Length > 30) surum = surum.Substring(0, 30);
                // Login uses _http directly, so it sends no bearer header and gets no 401
                // refresh-and-retry.
                var yanit = await _http.PostAsJsonAsync(Url("api/v1/auth/login"),
                    new
                    {
                        kullaniciAdi,
                        parola,
                        cihazTipi = (DeviceInfo.Current.Manufacturer + " " + DeviceInfo.Current.Model).Trim(),
                        cihazIsletim = $"{DeviceInfo.Current.Platform} {DeviceInfo.Current.VersionString}",
                        cihazAdi = DeviceInfo.Current.Name,
                        istemciAnahtari = DeviceIdentity.GetClientKey(),
                        uygulamaSurumu = surum
                    }, ct);
                // A rejected login returns the server's explanation and the real status code.
                if (!yanit.IsSuccessStatusCode)
                {
                    SonHata = await HataMetniAsync(yanit);
                    return ApiSonuc<bool>.Basarisiz(SonHata, (int)yanit.StatusCode);
                }
                var sonuc = await yanit.Content.ReadFromJsonAsync<TokenYaniti>(Secenekler, ct);
                // A 2xx body with no access token still counts as a failure, reported with the 2xx
                // status code.
                if (sonuc == null || string.IsNullOrEmpty(sonuc.AccessToken))
                {
                    SonHata = "Sunucu geçersiz yanıt döndü.";
                    return ApiSonuc<bool>.Basarisiz(SonHata, (int)yanit.StatusCode);
                }
                // Both tokens and the profile are stored before success is returned, so a restart
                // can restore the session.
                await TokenlariYazAsync(sonuc);
                return ApiSonuc<bool>.Basarili(true);
            }
            catch (Exception ex)
            {
                // Exceptions (network, timeout, bad JSON) are reported with status 0.
                SonHata = AgHatasiMetni(ex);
                return ApiSonuc<bool>.Basarisiz(SonHata, 0);
            }
        }

        /// <summary>Güncel kullanıcı bilgisini ve yetkileri sunucudan getirir.</summary>
        public async Task<ApiSonuc<MeDto>> BenimleTazeleAsync(CancellationToken ct = default)
        {
            // Going through GetAsync gives this call the automatic token refresh.
            var sonuc = await GetAsync<MeDto>("api/v1/auth/me", ct);
            if (sonuc.BasariliMi && sonuc.Veri != null)
            {
                Ben = sonuc.Veri;
                // Caching the profile lets OturumuGeriYukleAsync restore Ben without a network
                // call.
                await GuvenliYazAsync(AnahtarKullanici, JsonSerializer.Serialize(Ben, Secenekler));
            }
            return sonuc;
        }

        public async Task CikisAsync(CancellationToken ct = default)
        {
            try
            {
                // The server logout is best effort; any error is swallowed so local state is
                // always cleared below.
                if (!string.IsNullOrEmpty(_yenilemeTokeni))
                    await _http.PostAsJsonAsync(Url("api/v1/auth/logout"), new { refreshToken = _yenilemeTokeni }, ct);
            }
            catch { }
            // Clearing memory and both stores makes OturumVar false and stops further bearer
            // headers.
            _erisimTokeni = null;
            _yenilemeTokeni = null;
            Ben = null;
            GuvenliSil(AnahtarErisim);
            GuvenliSil(AnahtarYenileme);
            GuvenliSil(AnahtarKullanici);
        }

        // ---------------------------------------------------------------
        // GET / POST yardımcıları
        // ---------------------------------------------------------------
        public Task<ApiSonuc<T>> GetAsync<T>(string yol, CancellationToken ct = default)
            => GonderAsync<T>(() => new HttpRequestMessage(HttpMethod.Get, Url(yol)), ct);

        /// <summary>
        /// The factory builds a new request on each attempt, because a sent HttpRequestMessage
        /// cannot be sent again; both attempts carry the same Idempotency-Key, so the server can
        /// recognise the retry.
        /// </summary>
        public Task<ApiSonuc<T>> PostAsync<T>(string yol, object govde, string idempotencyKey, CancellationToken ct = default)
            => GonderAsync<T>(() =>
            {
                var m = new HttpRequestMessage(HttpMethod.Post, Url(yol));
                if (govde != null)
                    m.Content = JsonContent.Create(govde, options: Secenekler);
                m.Headers.TryAddWithoutValidation("Idempotency-Key", idempotencyKey);
                return m;
            }, ct);

        /// <summary>Zorunlu şifre değişimi (ilk girişte / sıfırlama sonrası).</summary>
        public async Task<ApiSonuc<bool>> SifreDegistirAsync(string eskiSifre, string yeniSifre, CancellationToken ct = default)
        {
            // This call sends no Idempotency-Key, and the response body is only read as object.
            var sonuc = await GonderAsync<object>(() =>
                new HttpRequestMessage(HttpMethod.Post, Url("api/v1/auth/change-password"))
                {
                    Content = JsonContent.Create(new { eskiSifre, yeniSifre }, options: Secenekler)
                }, ct);
            // The local flag is cleared at once; the next BenimleTazeleAsync replaces it with the
            // server's value.
            if (sonuc.BasariliMi && Ben != null) Ben.MustChangePassword = false;
            // On failure the server message is kept, with a fixed text as fallback when it is
            // null.
            return sonuc.BasariliMi ? ApiSonuc<bool>.Basarili(true) : ApiSonuc<bool>.Basarisiz(sonuc.Hata ?? "Şifre değiştirilemedi.", sonuc.DurumKodu);
        }

        public Task<ApiSonuc<T>> PutAsync<T>(string yol, object govde, string idempotencyKey, CancellationToken ct = default)
            => GonderAsync<T>(() =>
            {
                var m = new HttpRequestMessage(HttpMethod.Put, Url(yol));
                if (govde != null)
                    m.Content = JsonContent.Create(govde, options: Secenekler);
                m.Headers.TryAddWithoutValidation("Idempotency-Key", idempotencyKey);
                return m;
            }, ct);

        /// <summary>
        /// DELETE carries no body and no Idempotency-Key.
        /// </summary>
        public Task<ApiSonuc<T>> DeleteAsync<T>(string yol, CancellationToken ct = default)
            => GonderAsync<T>(() => new HttpRequestMessage(HttpMethod.Delete, Url(yol)), ct);

        // Multipart — işlem emri fotoğrafı gibi.
        // dosyalar: (paramAdı, dosyaAdı, ikilik, mimeTipi) tuple listesi
        public Task<ApiSonuc<T>> PostMultipartAsync<T>(string yol, object meta,
            IReadOnlyList<(string paramAdi, string dosyaAdi, byte[] icerik, string mime)> dosyalar,
            string idempotencyKey, CancellationToken ct = default)
            => GonderAsync<T>(() =>
            {
                // The meta object goes in as a JSON part named "meta", ahead of the file parts.
                var form = new MultipartFormDataContent();
                if (meta != null)
                {
                    var metaJson = new StringContent(JsonSerializer.Serialize(meta, Secenekler),
                        System.Text.Encoding.UTF8, "application/json");
                    form.Add(metaJson, "meta");
                }
                // A null dosyalar throws inside the factory; GonderAsync catches this and returns
                // a failure with status 0.
                foreach (var (paramAdi, dosyaAdi, icerik, mime) in dosyalar)
                {
                    // Each part gets its own Content-Type taken from the tuple's mime value.
                    var parca = new ByteArrayContent(icerik);
                    parca.Headers.ContentType = new MediaTypeHeaderValue(mime);
                    form.Add(parca, paramAdi, dosyaAdi);
                }
                var m = new HttpRequestMessage(HttpMethod.Post, Url(yol)) { Content = form };
                m.Headers.TryAddWithoutValidation("Idempotency-Key", idempotencyKey);
                return m;
            }, ct);

        // İkili (ör. zimmet tutanak PDF'i) indir.
        public async Task<byte[]> BaytIndirAsync(string yol, CancellationToken ct = default)
        {
            try
            {
                // The loop runs with deneme 0 and repeats with 1 only after a 401 and a successful
                // refresh; a second 401, or a failed refresh, ends in the non-success branch.
                for (var deneme = 0; ; deneme++)
                using (var istek = new HttpRequestMessage(HttpMethod.Get, Url(yol)))
                {
                    if (!string.IsNullOrEmpty(_erisimTokeni))
                        istek.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _erisimTokeni);
                    using (var yanit = await _http.SendAsync(istek, ct))
                    {
                        // After a 401, one retry once the token is refreshed, as in GonderAsync.
                        if (yanit.StatusCode == HttpStatusCode.Unauthorized && deneme == 0 && await TokeniYenileAsync(ct)) continue;
                        // Failures return null with SonHata set, not an ApiSonuc, so callers must
                        // check for null.
                        if (!yanit.IsSuccessStatusCode) { SonHata = await HataMetniAsync(yanit); return null; }
                        return await yanit.Content.ReadAsByteArrayAsync(ct);
                    }
                }
            }
            catch (Exception ex) { SonHata = AgHatasiMetni(ex); return null; }
        }

        // ---------------------------------------------------------------
        // Yardımcılar
        // ---------------------------------------------------------------
        /// <summary>
        /// Sorgu string'i üret: SorguEkle("api/x", ("a","1"), ("b",null), ("c",true)) → "api/x?a=1&c=true".
        /// null değerli parametreleri atlar; gerisini URL-encode eder.
        /// </summary>
        public static string SorguEkle(string yol, params (string anahtar, object deger)[] parametreler)
        {
            // Example: ("d", 1.5) gives "d=1.5" even under a comma-decimal culture, because
            // IFormattable values use the invariant culture.
            var parcalar = new List<string>();
            foreach (var (anahtar, deger) in parametreler)
            {
                if (deger == null) continue;
                string s;
                // Booleans are written in lowercase, which differs from bool.ToString's
                // "True"/"False".
                if (deger is bool b) s = b ? "true" : "false";
                else if (deger is DateTime dt) s = dt.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                else if (deger is System.IFormattable f) s = f.ToString(null, CultureInfo.InvariantCulture);
                else s = deger.ToString();
                // Values that format to an empty string are dropped, just as nulls are, so ("q",
                // "") adds nothing.
                if (!string.IsNullOrEmpty(s))
                    parcalar.Add(Uri.EscapeDataString(anahtar) + "=" + Uri.EscapeDataString(s));
            }
            // With no surviving parameters the path is returned unchanged, without a trailing "?".
            return parcalar.Count == 0 ? yol : yol + "?" + string.Join("&", parcalar);
        }

        /// <summary>Her yazma için benzersiz idempotency anahtarı üret.</summary>
        public string YeniIslemAnahtari()
        {
            // The format is clientKey:userId:32 hex digits; userId is 0 while Ben is null, and the
            // GUID keeps keys unique.
            return $"{DeviceIdentity.GetClientKey()}:{Ben?.UserId ?? 0}:{Guid.NewGuid():N}";
        }

        /// <summary>
        /// The result depends on the status: a 2xx is deserialized, 304 becomes Degismedi, other
        /// codes become Basarisiz with the server's text, and exceptions give status 0.
        /// </summary>
        private async Task<ApiSonuc<T>> GonderAsync<T>(Func<HttpRequestMessage> kur, CancellationToken ct)
        {
            SonHata = null;
            // At most two sends: the first attempt and one retry after a refresh.
            int deneme = 0;
            while (deneme < 2)
            {
                HttpResponseMessage yanit = null;
                try
                {
                    // The request is built again on each pass, so a retried POST gets fresh
                    // content.
                    using (var istek = kur())
                    {
                        if (!string.IsNullOrEmpty(_erisimTokeni))
                            istek.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _erisimTokeni);
                        yanit = await _http.SendAsync(istek, ct);

                        // Tek seferlik 401 retry.
                        if (yanit.StatusCode == HttpStatusCode.Unauthorized && deneme == 0)
                        {
                            yanit.Dispose();
                            if (await TokeniYenileAsync(ct)) { deneme++; continue; }
                            // A failed refresh does not clear the stored tokens; the caller gets
                            // status 401 and the session message.
                            SonHata = "Oturum sona erdi. Tekrar giriş yapın.";
                            return ApiSonuc<T>.Basarisiz(SonHata, 401);
                        }

                        // 304 has to be excluded here, because IsSuccessStatusCode is true only
                        // for 200 to 299.
                        if (!yanit.IsSuccessStatusCode && yanit.StatusCode != HttpStatusCode.NotModified)
                        {
                            SonHata = await HataMetniAsync(yanit);
                            return ApiSonuc<T>.Basarisiz(SonHata, (int)yanit.StatusCode);
                        }

                        if (yanit.StatusCode == HttpStatusCode.NotModified)
                            return ApiSonuc<T>.Degismedi();

                        // A success with an empty body makes System.Text.Json throw, which the
                        // catch below reports as status 0.
                        var icerik = await yanit.Content.ReadFromJsonAsync<T>(Secenekler, ct);
                        // Only the presence of the Idempotency-Replayed header is checked, not its
                        // value.
                        var tekrar = yanit.Headers.TryGetValues("Idempotency-Replayed", out _);
                        return ApiSonuc<T>.Basarili(icerik, tekrar);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from building, sending or reading, including cancellation,
                    // ends the loop with status 0.
                    SonHata = AgHatasiMetni(ex);
                    return ApiSonuc<T>.Basarisiz(SonHata, 0);
                }
                finally
                {
                    yanit?.Dispose();
                }
            }
            return ApiSonuc<T>.Basarisiz(SonHata ?? "İstek tamamlanamadı.", 0);
        }

        private async Task<bool> TokeniYenileAsync(CancellationToken ct)
        {
            // This unlocked check skips the semaphore when there is nothing to refresh.
            if (string.IsNullOrEmpty(_yenilemeTokeni)) return false;
            // WaitAsync sits outside the try, so Release in finally runs only after the semaphore
            // was actually taken.
            await _yenilemeKilidi.WaitAsync(ct);
            try
            {
                // Reading again under the lock makes a waiting caller use the refresh token the
                // previous holder stored.
                var r = _yenilemeTokeni;
                if (string.IsNullOrEmpty(r)) return false;
                var istek = new HttpRequestMessage(HttpMethod.Post, Url("api/v1/auth/refresh"));
                istek.Content = JsonContent.Create(
                    new { refreshToken = r, istemciAnahtari = DeviceIdentity.GetClientKey() }, options: Secenekler);
                using (istek)
                {
                    using (var yanit = await _http.SendAsync(istek, ct))
                    {
                        // A rejected refresh returns false and keeps the old tokens; GonderAsync
                        // then reports the session as expired.
                        if (!yanit.IsSuccessStatusCode) return false;
                        var sonuc = await yanit.Content.ReadFromJsonAsync<TokenYaniti>(Secenekler, ct);
                        if (sonuc == null || string.IsNullOrEmpty(sonuc.AccessToken)) return false;
                        await TokenlariYazAsync(sonuc);
                        return true;
                    }
                }
            }
            catch { return false; }
            finally { _yenilemeKilidi.Release(); }
        }

        private async Task TokenlariYazAsync(TokenYaniti t)
        {
            // The server's profile replaces Ben even when it is null; a null profile is serialized
            // as "null" and restores as null.
            _erisimTokeni = t.AccessToken;
            _yenilemeTokeni = t.RefreshToken;
            Ben = t.Me;
            await GuvenliYazAsync(AnahtarErisim, t.AccessToken);
            // A missing refresh token is stored as empty, which GuvenliOkuAsync later reads back
            // as null.
            await GuvenliYazAsync(AnahtarYenileme, t.RefreshToken ?? "");
            await GuvenliYazAsync(AnahtarKullanici, JsonSerializer.Serialize(t.Me, Secenekler));
        }

        /// <summary>
        /// Set on the first SecureStorage failure in this process and never reset.
        /// </summary>
        public static bool GuvenliDepoKullanilamiyor { get; private set; } = false;

        private static async Task GuvenliYazAsync(string anahtar, string deger)
        {
            try { await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(anahtar, deger); }
            catch { GuvenliDepoKullanilamiyor = true; Microsoft.Maui.Storage.Preferences.Set(anahtar, deger); }
        }

        private static async Task<string> GuvenliOkuAsync(string anahtar)
        {
            // An empty secure read falls through to Preferences as well, which finds values
            // written by the fallback path.
            try { var v = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(anahtar); if (!string.IsNullOrEmpty(v)) return v; }
            catch { GuvenliDepoKullanilamiyor = true; }
            var yedek = Microsoft.Maui.Storage.Preferences.Get(anahtar, "");
            // Empty is turned into null, so callers test one "absent" case.
            return string.IsNullOrEmpty(yedek) ? null : yedek;
        }

        private static void GuvenliSil(string anahtar)
        {
            // Both stores are cleared, since a value may live in either one.
            try { Microsoft.Maui.Storage.SecureStorage.Default.Remove(anahtar); } catch { }
            Microsoft.Maui.Storage.Preferences.Remove(anahtar);
        }

        // ---------------------------------------------------------------
        // Sunucu adresi — Ayarlar > Sunucu'dan seçilir; kalıcı saklanır.
        // ---------------------------------------------------------------

        /// <summary>Kanonik sunucu adresi — yayın API'si.</summary>
        public const string KanonikAdres = "https://api.ornek-sunucu.example/";
        /// <summary>Yerel ağ / LAN varyantı — Ayarlar'dan seçilir.</summary>
        public const string YerelAdres = "http://192.168.0.4:8080/";

        /// <summary>
        /// The Preferences key for an address typed in by hand; it takes priority over every other
        /// choice.
        /// </summary>
        private const string AnahtarApiAdres = "ApiBaseOverride";
        /// <summary>
        /// Static, so the cleanup below runs once per process.
        /// </summary>
        private static bool _elleAdresDenetlendi = false;

        /// <summary>
        /// The order is: address typed by hand, then the IsLocalServer flag choosing YerelAdres,
        /// otherwise KanonikAdres; this runs for every request, so a change applies to the next
        /// call.
        /// </summary>
        public static string TabanAdres()
        {
            EskimisElleAdresiTemizle();
            var ip = Microsoft.Maui.Storage.Preferences.Get(AnahtarApiAdres, "");
            if (!string.IsNullOrWhiteSpace(ip)) return ip.Trim();
            return Microsoft.Maui.Storage.Preferences.Get("IsLocalServer", false)
                ? YerelAdres
                : KanonikAdres;
        }

        /// <summary>Eski sürümlerden kalan, artık erişilemeyen elle girilmiş
        /// adresleri ilk TabanAdres çağrısında bir kez siler ki
        /// Ayarlar'dan manuel reset gerekmesin.</summary>
        private static void EskimisElleAdresiTemizle()
        {
            // The flag is set before the check, so even an exception inside does not cause a
            // second attempt.
            if (_elleAdresDenetlendi) return;
            _elleAdresDenetlendi = true;
            try
            {
                var mevcut = Microsoft.Maui.Storage.Preferences.Get(AnahtarApiAdres, "");
                if (string.IsNullOrWhiteSpace(mevcut)) return;
                // A stored address is removed only if it contains one of these literal fragments;
                // any other value is kept.
                if (mevcut.Contains(":8586", StringComparison.Ordinal)
                    || mevcut.Contains("192.168.0.7", StringComparison.Ordinal)
                    || mevcut.Contains("203.0.113.25", StringComparison.Ordinal))
                    Microsoft.Maui.Storage.Preferences.Remove(AnahtarApiAdres);
            }
            catch { }
        }

        public static void ApiAdresiAyarla(string adres)
        {
            // A blank input removes the address typed by hand, which hands the choice back to the
            // IsLocalServer flag.
            if (string.IsNullOrWhiteSpace(adres))
                Microsoft.Maui.Storage.Preferences.Remove(AnahtarApiAdres);
            else
                Microsoft.Maui.Storage.Preferences.Set(AnahtarApiAdres, adres.Trim());
        }

        /// <summary>
        /// Returns the raw stored value, empty when unset; this getter does not run the cleanup.
        /// </summary>
        public static string ElleApiAdresi =>
            Microsoft.Maui.Storage.Preferences.Get(AnahtarApiAdres, "");

        /// <summary>Taban adresi ile "api/v1/..." göreli yolunu birleştirir.</summary>
        private static string Url(string yol)
        {
            // Slashes are trimmed on both sides so that "base/" + "/api/v1/x" is joined with
            // exactly one slash.
            var taban = TabanAdres().TrimEnd('/');
            return taban + "/" + yol.TrimStart('/');
        }

        /// <summary>
        /// Web defaults use camelCase names and case-insensitive property matching, both for
        /// request bodies and for parsing responses.
        /// </summary>
        private static readonly JsonSerializerOptions Secenekler = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private static async Task<string> HataMetniAsync(HttpResponseMessage yanit)
        {
            try
            {
                // The server's "aciklama" text is preferred; an unreadable or non-JSON body is
                // ignored and the status-code message is used.
                var hata = await yanit.Content.ReadFromJsonAsync<ApiHatasi>(Secenekler);
                if (!string.IsNullOrWhiteSpace(hata?.Aciklama)) return hata.Aciklama;
            }
            catch { }
            // Codes without their own entry give a generic message with the number, e.g. 500 gives
            // "Sunucu hatası (500).".
            return yanit.StatusCode switch
            {
                HttpStatusCode.Unauthorized => "Oturum geçersiz. Tekrar giriş yapın.",
                HttpStatusCode.Forbidden    => "Bu işlem için yetkiniz yok.",
                HttpStatusCode.NotFound     => "Kayıt bulunamadı.",
                HttpStatusCode.Conflict     => "Bu işlem zaten sürüyor veya çakışma var.",
                _                           => $"Sunucu hatası ({(int)yanit.StatusCode})."
            };
        }

        private static string AgHatasiMetni(Exception ex)
        {
            // The order matters: HttpClient timeouts arrive as TaskCanceledException, and
            // connection failures as HttpRequestException.
            if (ex is TaskCanceledException)
                return "Sunucu yanıt vermedi (zaman aşımı). Bağlantınızı kontrol edip tekrar deneyin.";
            if (ex is HttpRequestException)
                return "Sunucuya ulaşılamıyor. Wi-Fi / mobil veri bağlantınızı kontrol edin.";
            return "Bağlantı hatası: " + ex.Message;
        }
    }
}
