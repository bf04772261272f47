/*
 * Tracks whether the field sales session is usable. It drives session restore and login through
 * the API client and reduces the outcome to a Durum status and an Aciklama message. The start
 * methods store the running task in _koşan without awaiting it. HazirAsync later awaits that task
 * so callers read a settled status. Calistir first tries to restore and refresh a saved session,
 * then falls back to a credential login and maps failure codes to statuses. Even a successful
 * attempt ends as YetkiYok unless the loaded user is an admin or has sales mobile enabled.
 */
using Microsoft.Maui.Storage;

namespace CYRIVIA.Mobile.Services.Api;

/// <summary>
/// Saha satış uygulamasının oturum yöneticisi.
/// </summary>
public sealed class ApiOturumu
{
    /// <summary>
    /// When this is false, every attempt returns at once and leaves Durum and Aciklama unchanged.
    /// </summary>
    public static bool ElSikismasiAktif { get; set; } = true;

    private readonly CyriviaApiClient _api;
    private Task? _koşan;
    /// <summary>
    /// Lets only one Calistir attempt run at a time. Later attempts wait until the previous one
    /// releases it.
    /// </summary>
    private readonly SemaphoreSlim _kilit = new(1, 1);

    public ApiOturumu(CyriviaApiClient api) => _api = api;

    /// <summary>Oturumun şu anki durumu.</summary>
    public ApiOturumDurumu Durum { get; private set; }

    /// <summary>Son durumun açıklaması.</summary>
    public string? Aciklama { get; private set; }

    /// <summary>Son el sıkışma denemesinin zamanı (UTC).</summary>
    public DateTime? SonDenemeUtc { get; private set; }

    /// <summary>
    /// Verilen kimlikle el sıkışmayı başlatır (ElSikismasiAktif kapalıysa bir şey yapmaz).
    /// Beklemez.
    /// </summary>
    public void ElSikismayiBaslat(string kullanici, string parola, bool hashGecerli)
    {
        _koşan = Calistir(kullanici, parola, hashGecerli);
    }

    /// <summary>
    /// Kaydedilmiş oturumu kimliksiz geri yüklemeyi başlatır. Beklemez.
    /// </summary>
    public void GeriYuklemeyiBaslat()
    {
        _koşan = Calistir(null, null, true);
    }

    /// <summary>
    /// Girişten sonra oturumu açık olarak işaretler.
    /// </summary>
    public void GirisSonrasiIsaretle()
    {
        // Clearing the task makes HazirAsync return the status set here without waiting.
        _koşan = null;
        YetkiyeGoreAyarla();
    }

    /// <summary>Başlangıç el sıkışmasının bitmesini bekler (en fazla ct kadar).</summary>
    public async Task<ApiOturumDurumu> HazirAsync(CancellationToken ct = default)
    {
        var t = _koşan;
        if (t != null && !t.IsCompleted)
        {
            // Reports Suruyor while waiting. If ct cancels first, the cancellation is swallowed
            // and the status as it stands at that moment is returned.
            Durum = ApiOturumDurumu.Suruyor;
            try { await t.WaitAsync(ct); } catch (OperationCanceledException) { }
        }
        return Durum;
    }

    /// <summary>
    /// Kayıtlı kullanıcı adı ve verilen parolayla girişi zorlar ve sonucu döndürür.
    /// </summary>
    public async Task<ApiOturumDurumu> ElleGirisAsync(string parola,
        CancellationToken ct = default)
    {
        // Reads the saved username. If it or the password is blank, the method fails at once
        // without contacting the API.
        var user = Preferences.Get("Username", "");
        if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(parola))
        {
            Ayarla(ApiOturumDurumu.KimlikGecersiz, "Kullanıcı adı ve parola gerekli.");
            return Durum;
        }
        // zorlaGiris skips the saved-session restore and goes straight to a credential login.
        _koşan = Calistir(user, parola, hashGecerli: true, zorlaGiris: true);
        return await HazirAsync(ct);
    }

    /// <summary>
    /// Çıkışta oturumu tamamen sıfırlar.
    /// </summary>
    public async Task KapatAsync(CancellationToken ct = default)
    {
        // The finally block resets local state even if the API sign-out throws, and the exception
        // still propagates.
        try { await _api.CikisAsync(ct); }
        finally
        {
            Durum = ApiOturumDurumu.Baslamadi;
            Aciklama = null;
            _koşan = null;
        }
    }

    private async Task Calistir(string? kullanici, string? parola,
        bool hashGecerli, bool zorlaGiris = false)
    {
        if (!ElSikismasiAktif) return;
        await _kilit.WaitAsync();
        try
        {
            SonDenemeUtc = DateTime.UtcNow;
            // A false hash flag ends the attempt before any network call, including the restore
            // path.
            if (!hashGecerli)
            {
                Ayarla(ApiOturumDurumu.ParolaSifirlamaGerekli,
                    "Hesabınızın parolası eski biçimde saklandığı için saha satış açılamıyor. " +
                    "Yöneticinizden parola sıfırlaması isteyin.");
                return;
            }
            Durum = ApiOturumDurumu.Suruyor;
            ApiSonuc<bool> el;
            ApiSonuc<MeDto> me;
            if (!zorlaGiris)
            {
                await _api.OturumuGeriYukleAsync();
                if (_api.OturumVar)
                {
                    me = await _api.BenimleTazeleAsync();
                    if (me.BasariliMi) { YetkiyeGoreAyarla(); return; }
                    // Status code 0 is treated as no network and stops here. Other refresh
                    // failures fall through to a fresh credential login.
                    if (me.DurumKodu == 0)
                    {
                        Ayarla(ApiOturumDurumu.AgYok, _api.SonHata);
                        return;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(kullanici) || string.IsNullOrWhiteSpace(parola))
            {
                Ayarla(ApiOturumDurumu.KimlikGecersiz,
                    "Satış oturumunuzun süresi doldu. Devam etmek için parolanızı girin.");
                return;
            }
            el = await _api.GirisAsync(kullanici, parola);
            if (el.BasariliMi) { YetkiyeGoreAyarla(); return; }
            // Unlisted codes, such as 500, also map to AgYok, with the client's last error as the
            // message.
            var ozet = el.DurumKodu switch
            {
                0 => ApiOturumDurumu.AgYok,
                401 => ApiOturumDurumu.KimlikGecersiz,
                409 => ApiOturumDurumu.ParolaSifirlamaGerekli,
                423 => ApiOturumDurumu.HesapKilitli,
                429 => ApiOturumDurumu.SunucuMesgul,
                _ => ApiOturumDurumu.AgYok,
            };
            Ayarla(ozet, _api.SonHata);
        }
        catch (Exception ex)
        {
            // Any exception becomes AgYok with the exception's message, and the finally block
            // always releases the semaphore.
            Ayarla(ApiOturumDurumu.AgYok, ex.Message);
        }
        finally
        {
            _kilit.Release();
        }
    }

    private void YetkiyeGoreAyarla()
    {
        Ayarla(SatisErisimiVar ? ApiOturumDurumu.Acik : ApiOturumDurumu.YetkiYok, null);
    }

    public bool SatisErisimiVar
    {
        get
        {
            var b = _api.Ben;
            return b != null && (b.IsAdmin || b.SalesMobileEnabled);
        }
    }

    private void Ayarla(ApiOturumDurumu durum, string? aciklama)
    {
        Durum = durum; Aciklama = aciklama;
    }
}
