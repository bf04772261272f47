/*
 * Backs the general dashboard screen. On construction it reads the session and stored preferences
 * to set the welcome text, the role badge and three flags that decide which shortcut cards are
 * visible. Every navigation command goes through one helper that turns a Shell navigation failure
 * into an alert titled with the screen name. Reminder planning only runs when the PDKS flag is
 * set, so it depends on RefreshPermissions having run first, which the constructor does. Logout
 * asks for confirmation, tries a time-bounded server logout, cancels reminders, clears local
 * session data and returns to the login route.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels;

public partial class GenelPanoViewModel : ObservableObject
{
    private readonly CyriviaApiClient _api;

    // Rol-şablon: yetkiye göre görünen hızlı erişim kartları
    [ObservableProperty] private bool _canTalepler;
    /// <summary>
    /// Same permission code as CanTalepler but checked with an extra argument, so the approvals
    /// card can be hidden while the requisitions card shows.
    /// </summary>
    [ObservableProperty] private bool _canOnaylar;
    [ObservableProperty] private bool _canPdks;

    // İzin zamanı hatırlatıcıları
    private readonly Services.PdksHatirlaticiServisi _hatirlatici;
    private readonly OperasyonApiServisi _operasyon;

    /// <summary>
    /// Computed rather than stored, so it never raises a change by itself; RefreshPermissions and
    /// CycleTheme raise it by hand.
    /// </summary>
    public string ThemeIcon => ThemeService.Icon;

    /// <summary>Yüklü uygulama sürümü.</summary>
    public string AppVersionText => "v" + Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;

    [ObservableProperty] private string _welcomeText = "";
    [ObservableProperty] private string _rolRozeti = "";

    public GenelPanoViewModel(CyriviaApiClient api, OperasyonApiServisi operasyon, Services.PdksHatirlaticiServisi hatirlatici)
    {
        _api = api;
        _operasyon = operasyon;
        _hatirlatici = hatirlatici;
        RefreshPermissions();
    }

    /// <summary>PDKS izin zamanı hatırlatmaları — yalnız PDKS yetkisi olanlar için. O günün
    /// vardiya penceresi ve giriş/çıkış durumu alınır, hatırlatıcılar buna göre planlanır.
    /// Hata olursa sessizce geçilir.</summary>
    public async System.Threading.Tasks.Task PdksHatirlatmalariniPlanlaAsync()
    {
        // CanPdks reflects the last RefreshPermissions call, so refresh permissions before
        // planning if the session may have changed.
        if (!CanPdks) return;
        try
        {
            ApiSonuc<BugunDurumuM> sonuc = await _operasyon.PdksBugunAsync();
            // On a failed or empty response no planning call is made at all.
            if (!sonuc.BasariliMi || sonuc.Veri == null) return;
            // Only whether a check-out exists is passed on, as a bool, not its time.
            await _hatirlatici.PlanlaAsync(sonuc.Veri.VardiyaBaslangic, sonuc.Veri.VardiyaBitis,
                sonuc.Veri.GirisZamani, sonuc.Veri.CikisZamani.HasValue);
        }
        catch { }
    }

    /// <summary>Karşılama metni, rol rozeti ve görünür kısayol kartlarının yetkileri.</summary>
    public void RefreshPermissions()
    {
        // Falls back to "Kullanıcı" when no FullName is stored, which is the case after logout
        // removes that key.
        WelcomeText = Preferences.Get("FullName", "Kullanıcı");
        RolRozeti = MobileSession.RolRozeti;
        CanTalepler = MobileSession.HasPermission("PURCH.REQUISITIONS.VIEW");
        CanOnaylar = MobileSession.HasPermission("PURCH.REQUISITIONS.VIEW", 'A');
        CanPdks = MobileSession.HasPermission("HR.PDKS.VIEW");
        // Raised here too so the icon follows a theme change made while another screen was shown.
        OnPropertyChanged(nameof(ThemeIcon));
    }

    [RelayCommand]
    private void CycleTheme()
    {
        ThemeService.Cycle();
        OnPropertyChanged(nameof(ThemeIcon));
    }

    /// <summary>Ortak gezinti — rota açılamazsa başlıkla birlikte hata gösterilir.</summary>
    private static async System.Threading.Tasks.Task GitAsync(string rota, string baslik)
    {
        // Exceptions are caught and shown as an alert, so a navigation command's task does not end
        // faulted.
        try { await Shell.Current.GoToAsync(rota); }
        catch (Exception ex) { await Shell.Current.DisplayAlert(baslik, "Ekran açılamadı: " + ex.Message, "Tamam"); }
    }

    [RelayCommand] private Task NavigateToTaleplerAsync() => GitAsync("taleppanel", "Talepler");
    [RelayCommand] private Task NavigateToDestekAsync() => GitAsync("destekpanel", "Destek");
    [RelayCommand] private Task NavigateToOnaylarAsync() => GitAsync("onaymerkezi", "Onay Merkezi");
    [RelayCommand] private Task NavigateToPdksAsync() => GitAsync("pdks", "PDKS");
    /// <summary>
    /// The placeholder route receives the screen title as an escaped query value.
    /// </summary>
    [RelayCommand] private Task NavigateToBordroAsync() => GitAsync("yakinda?baslik=" + Uri.EscapeDataString("Bordro"), "Bordro");
    [RelayCommand] private Task NavigateToAyarlarAsync() => GitAsync("ayarlar", "Ayarlar");

    [RelayCommand]
    private async Task LogoutAsync()
    {
        bool onay = await Shell.Current.DisplayAlert("Çıkış Yap", "Oturum kapatılsın mı? (Kayıtlı oturum silinir, yeniden giriş gerekir.)", "Çıkış Yap", "Vazgeç");
        if (!onay) return;

        // 4 sn'lik hard-timeout — sunucu yoksa hapsolma
        using (var cts = new System.Threading.CancellationTokenSource(System.TimeSpan.FromSeconds(4)))
        {
            // A timeout cancellation or any server error is swallowed so the local logout below
            // always goes ahead.
            try { await _api.CikisAsync(cts.Token); } catch { }
        }

        // Çıkışta planlı İZİN ZAMANI hatırlatıcıları temizlenir
        _hatirlatici.TumunuIptalEt();

        // Yerel oturum silinir — yeniden giriş sorulur
        MobileSession.Clear();
        // FullName is among the removed keys, so the next welcome text shows the fallback name.
        foreach (var k in new[] { "UserId", "Username", "FullName", "SessionActive" })
            Preferences.Remove(k);

        // The leading double slash makes this an absolute Shell route, replacing the current
        // navigation stack.
        await Shell.Current.GoToAsync("//login");
    }
}
