/*
 * Changes the signed-in user's password after local checks and offers a way to leave without
 * changing it. The validation checks run in order, and the first one that fails sets HataMetni and
 * stops before any API call. On success the user sees a toast and moves to the main page. Logout
 * tries a server sign-out limited to four seconds, ignores any failure, then clears the local
 * session and stored user keys before returning to login.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels;

/// <summary>
/// Şifre değiştirme — kullanıcı kendi şifresini değiştirir + ilk girişte zorla.
/// </summary>
public partial class SifreDegistirViewModel : ObservableObject
{
    private readonly CyriviaApiClient _api;

    [ObservableProperty] private string _eskiSifre = "";
    [ObservableProperty] private string _yeniSifre = "";
    [ObservableProperty] private string _yeniSifreTekrar = "";

    [ObservableProperty] private bool _mesgul;
    [ObservableProperty] private string? _hataMetni;

    public SifreDegistirViewModel(CyriviaApiClient api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task DegistirAsync()
    {
        if (Mesgul) return;

        HataMetni = null;

        // The checks run in this order, so only the first problem found is shown to the user.
        if (string.IsNullOrEmpty(EskiSifre))
        { HataMetni = "Mevcut şifrenizi girin (ilk girişte: TC kimlik numaranızın son 6 hanesi)."; return; }
        if (YeniSifre.Length < 6)
        { HataMetni = "Yeni şifre en az 6 karakter olmalı."; return; }
        if (YeniSifre != YeniSifreTekrar)
        { HataMetni = "Yeni şifreler birbirini tutmuyor."; return; }
        // The comparison is ordinal and case-sensitive, so a new password that differs only in
        // letter case passes this check.
        if (YeniSifre == EskiSifre)
        { HataMetni = "Yeni şifre eskisiyle aynı olamaz."; return; }

        try
        {
            Mesgul = true;
            var sonuc = await _api.SifreDegistirAsync(EskiSifre, YeniSifre);
            if (!sonuc.BasariliMi)
            { HataMetni = sonuc.Hata ?? "Şifre değiştirilemedi — bağlantıyı kontrol edin."; return; }

            await ToastHelper.Bilgi("Şifreniz değiştirildi — iyi çalışmalar!");
            // The absolute route replaces the navigation stack, so back does not return to this
            // page.
            await Shell.Current.GoToAsync("//pano");
        }
        catch (Exception ex)
        {
            HataMetni = "Hata: " + ex.Message;
        }
        finally
        {
            Mesgul = false;
        }
    }

    /// <summary>Şifre değiştirmeden çıkış — mevcut oturumu kapat, login'e dön.</summary>
    [RelayCommand]
    private async Task CikisAsync()
    {
        try
        {
            // Caps the server sign-out at four seconds so a slow network cannot block leaving the
            // page.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
            await _api.CikisAsync(cts.Token);
        }
        catch
        {
            // Sunucuya ulaşılamazsa bile mobil tarafı temizleyelim
        }

        // Local cleanup runs whether or not the server call succeeded.
        MobileSession.Clear();
        // Removes the stored user keys so the next start does not treat the session as active.
        foreach (var k in new[] { "UserId", "Username", "FullName", "SessionActive" })
            Preferences.Remove(k);
        await Shell.Current.GoToAsync("//login");
    }
}
