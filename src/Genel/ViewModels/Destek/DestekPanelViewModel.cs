/*
 * Shows the signed-in user's name and role badge and opens the support screens through Shell
 * routes. The pool entry is shown only when the session grants the checked permission.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;

namespace CYRIVIA.Mobile.Genel.ViewModels.Destek;

/// <summary>
/// Destek Modülü Mobil Ekranı (Giriş Modülü): Destek paneli
/// (DestekPanelPage ViewModel'i).
/// </summary>
public partial class DestekPanelViewModel : ObservableObject
{
    [ObservableProperty]
    private string _kimlikMetni = "";

    [ObservableProperty]
    private bool _havuzGorunur;

    public DestekPanelViewModel()
    {
        // Runs once on creation; Yenile is public and can be called again to reread the session.
        Yenile();
    }

    public void Yenile()
    {
        KimlikMetni = MobileSession.FullName + " · " + MobileSession.RolRozeti;
        HavuzGorunur = MobileSession.HasPermission("SRV.REQUESTS.VIEW", 'U');
    }

    private static async Task GitAsync(string rota, string baslik)
    {
        try
        {
            // A navigation failure is shown as an alert titled with the screen name instead of
            // propagating.
            await Shell.Current.GoToAsync(rota);
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(baslik, "Ekran açılamadı: " + ex.Message, "Tamam");
        }
    }

    [RelayCommand] private Task DestekOlustur() => GitAsync("destekolustur", "Destek Bildir");
    [RelayCommand] private Task Taleplerim() => GitAsync("destektaleplerim", "Bildirimlerim");
    [RelayCommand] private Task Havuz() => GitAsync("destekhavuz", "Bekleyen Havuz");
}
