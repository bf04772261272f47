/*
 * Drives the login screen: it holds the bindable username, password, error text, progress text and
 * server choice, and it either restores a saved session or performs a fresh login. Both paths end
 * the same way. They write the user's id, name and full name to Preferences and load the user into
 * MobileSession. They then go to the password-change page when required, otherwise to the
 * dashboard and then the preferred start module. A restore is tried once per instance and depends
 * on the "SessionActive" preference that a successful LoginAsync sets. IsLoading covers each async
 * path and is cleared in finally blocks.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;

namespace CYRIVIA.Mobile.Genel.ViewModels;

public partial class GenelLoginViewModel : ObservableObject
{
    private readonly CyriviaApiClient _api;
    private readonly ApiOturumu _apiOturumu;
    /// <summary>
    /// Set on the first restore attempt, so every later call returns false at once, even if that
    /// first attempt failed.
    /// </summary>
    private bool _oturumGeriYuklemeDenendi;

    [ObservableProperty] private string _username = "";
    [ObservableProperty] private string _password = "";
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _progressMessage;

    /// <summary>Login spinner'ın altındaki metin — boşsa "Lütfen bekleyin…"e düşer.</summary>
    public string YuklemeMetni => string.IsNullOrWhiteSpace(ProgressMessage)
        ? "Lütfen bekleyin…"
        : ProgressMessage;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isSettingsOpen;
    [ObservableProperty] private bool _isLocalServer;

    /// <summary>
    /// Its change notification is raised from OnIsLocalServerChanged, because this is a computed
    /// property.
    /// </summary>
    public string ActiveServerLabel => IsLocalServer ? "Yerel Ağ" : "Uzak Sunucu";

    public GenelLoginViewModel(CyriviaApiClient api, ApiOturumu apiOturumu)
    {
        _api = api;
        _apiOturumu = apiOturumu;
        // When the stored value is true, assigning it here runs OnIsLocalServerChanged, which
        // writes the same value back to Preferences.
        IsLocalServer = Preferences.Get("IsLocalServer", false);
        Username = Preferences.Get("LastUsername", "");
        // The password is never prefilled; only the last username is.
        Password = "";
    }

    /// <summary>Sürüm göstergesi etiketi (v1.3.0 · firma adı formatı).</summary>
    public string AppVersionText => "v" + AppInfo.Current.VersionString + " · Örnek Market";

    /// <summary>
    /// Kayıtlı oturumu (yalnızca bir kez) geri yüklemeyi dener.
    /// </summary>
    public async Task<bool> TryRestoreSessionAsync()
    {
        if (_oturumGeriYuklemeDenendi)
            return false;

        _oturumGeriYuklemeDenendi = true;

        // Only a session that LoginAsync marked as active is restored.
        if (!Preferences.Get("SessionActive", false))
            return false;

        var uid = Preferences.Get("UserId", 0);
        var un = Preferences.Get("Username", "");
        var full = Preferences.Get("FullName", un);
        // A non-positive id or a blank username means the stored data is incomplete, so the
        // restore is skipped without showing an error.
        if (uid <= 0 || string.IsNullOrWhiteSpace(un))
            return false;

        try
        {
            IsLoading = true;
            ProgressMessage = $"Oturum geri yükleniyor: {full}…";

            // Starts the restore and awaits its readiness result; only Acik or YetkiYok together
            // with a loaded user record lets the restore continue.
            _apiOturumu.GeriYuklemeyiBaslat();
            var sonuc = await _apiOturumu.HazirAsync();

            // The session must be open (field sales access is not needed here) and must carry the
            // user record; if either is missing, the user stays on the login page.
            if (sonuc is not (ApiOturumDurumu.Acik or ApiOturumDurumu.YetkiYok) || _api.Ben == null)
            {
                // Oturum doğrulanamadı — login sayfasında kal
                ProgressMessage = null;
                ErrorMessage = _apiOturumu.Aciklama ?? "Kayıtlı oturum doğrulanamadı. Lütfen giriş yapın.";
                return false;
            }

            // The stored profile is refreshed from the server's user record, replacing the values
            // read above.
            MobileSession.LoadFromMe(_api.Ben);
            Preferences.Set("UserId", _api.Ben.UserId);
            Preferences.Set("Username", _api.Ben.Username);
            Preferences.Set("FullName", _api.Ben.FullName);

            ProgressMessage = null;

            if (_api.Ben.MustChangePassword)
            {
                // This relative route opens the password-change page and returns true without
                // going to the dashboard.
                await Shell.Current.GoToAsync("sifredegistir");
                return true;
            }

            // The absolute route resets navigation to the dashboard, and the start-module route is
            // then pushed on top of it.
            await Shell.Current.GoToAsync("//pano");
            await BaslangicModulunaGecAsync();
            return true;
        }
        catch (Exception ex)
        {
            // Any exception during readiness or navigation is logged and reported as a connection
            // problem; the finally block still clears IsLoading.
            Android.Util.Log.Info("ORNEK", $"[GENEL-LOGIN] Oturum geri yüklenemedi: {ex.Message}");
            ProgressMessage = null;
            ErrorMessage = "Oturum geri yüklenemedi (bağlantı yok). Giriş yapabilirsiniz.";
            return false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Oturum açıldıktan sonra tercihli başlangıç modülüne git. Modül artık
    // yoksa (rol/modül kaldırıldı): kullanıcıya bildirim.
    private static async Task BaslangicModulunaGecAsync()
    {
        try
        {
            // Returns the preferred module, or null together with a flag that tells whether a
            // preference existed but is no longer reachable.
            var (modul, kaldirilmis) = GenelModulKaydi.BaslangicModulu();
            if (modul != null)
            {
                await Shell.Current.GoToAsync(modul.Rota);
                return;
            }

            // When no preference was ever set, the flag is false, so the user stays on the
            // dashboard without a toast.
            if (kaldirilmis)
                await ToastHelper.Bilgi("Başlangıç modülü tercihinize erişiminiz kalktı — panoda kaldınız.");
        }
        catch { /* başlangıç modülü geçişi login'i bozmasın */ }
    }

    public string ThemeLabel => CYRIVIA.Mobile.Services.ThemeService.Label;

    [RelayCommand]
    private void CycleTheme()
    {
        CYRIVIA.Mobile.Services.ThemeService.Cycle();
        // ThemeLabel is computed, so its binding has to be notified by hand after the theme
        // cycles.
        OnPropertyChanged(nameof(ThemeLabel));
    }

    [RelayCommand]
    private void ToggleSettings() => IsSettingsOpen = !IsSettingsOpen;

    [RelayCommand]
    private void SelectLocal() => IsLocalServer = true;

    [RelayCommand]
    private void SelectRemote() => IsLocalServer = false;

    /// <summary>
    /// YuklemeMetni is derived from ProgressMessage. For example, setting ProgressMessage to null
    /// makes the spinner text fall back to "Lütfen bekleyin…".
    /// </summary>
    partial void OnProgressMessageChanged(string? value) => OnPropertyChanged(nameof(YuklemeMetni));

    partial void OnIsLocalServerChanged(bool value)
    {
        // Saving here means each switch, whether from the settings commands or the constructor, is
        // kept across restarts.
        Preferences.Set("IsLocalServer", value);
        OnPropertyChanged(nameof(ActiveServerLabel));
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        // Input that is only whitespace counts as empty, and nothing is sent to the server.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Kullanıcı adı ve şifre gerekli!";
            return;
        }
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            ProgressMessage = $"Giriş yapılıyor… ({ActiveServerLabel})";

            // Only the username is trimmed; the password is sent exactly as typed.
            var un = Username.Trim();
            var sonuc = await _api.GirisAsync(un, Password);

            if (!sonuc.BasariliMi || _api.Ben == null)
            {
                // Maps the status code to a message. For 0, 423 and any unlisted code, the
                // client's last error text takes precedence when it is present; for example, 401
                // always shows the wrong-credentials text.
                ErrorMessage = sonuc.DurumKodu switch
                {
                    0 => _api.SonHata ?? "Sunucuya ulaşılamadı. Bağlantınızı kontrol edin.",
                    401 => "Kullanıcı adı veya şifre hatalı.",
                    409 => "Hesabınızın şifresi güvenli biçimde saklanmıyor. Yöneticinizden şifre sıfırlaması isteyin.",
                    423 => _api.SonHata ?? "Hesabınız geçici olarak kilitli. Bir süre sonra tekrar deneyin.",
                    429 => "Sunucu şu an yoğun. Bir dakika sonra tekrar deneyin.",
                    _ => _api.SonHata ?? "Giriş yapılamadı.",
                };
                return;
            }

            var me = _api.Ben;
            // Falls back to the username when the full name is blank, so the restore progress text
            // still has a name to show.
            var full = string.IsNullOrWhiteSpace(me.FullName) ? me.Username : me.FullName;
            Preferences.Set("UserId", me.UserId);
            Preferences.Set("Username", me.Username);
            Preferences.Set("FullName", full);
            // TryRestoreSessionAsync checks this flag before it tries a restore.
            Preferences.Set("SessionActive", true);
            Preferences.Set("LastUsername", me.Username);

            MobileSession.LoadFromMe(me);
            _apiOturumu.GirisSonrasiIsaretle();

            if (me.MustChangePassword)
            {
                await Shell.Current.GoToAsync("sifredegistir");
                return;
            }

            await Shell.Current.GoToAsync("//pano");
            await BaslangicModulunaGecAsync();
        }
        catch (Exception ex)
        {
            // Exceptions from the API call or from navigation are shown with their raw message.
            ErrorMessage = $"Hata: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
            // Cleared in finally, so the spinner text resets on every exit, including the early
            // return after a failed login.
            ProgressMessage = null;
        }
    }
}
