/*
 * Supplies the requisition hub page with the signed-in user's name and role badge from
 * MobileSession and decides whether the approvals entry is shown. It opens the create, list and
 * approval screens by Shell route. Yenile reads the session at construction and can be called
 * again to pick up changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;

namespace CYRIVIA.Mobile.ViewModels.Talep;

/// <summary>Talepler paneli (TalepPanelPage ViewModel'i): giriş yapan kişi, oluştur / taleplerim /
/// onaylar (onaylar yalnızca onay yetkisiyle görünür).</summary>
public partial class TalepPanelViewModel : ObservableObject
{
    [ObservableProperty]
    private string _kimlikMetni = "";

    [ObservableProperty]
    private bool _onaylarGorunur;

    public TalepPanelViewModel()
    {
        Yenile();
    }

    public void Yenile()
    {
        KimlikMetni = MobileSession.FullName + " · " + MobileSession.RolRozeti;
        // The approvals entry is shown only when this permission check with 'A' passes.
        OnaylarGorunur = MobileSession.HasPermission("PURCH.REQUISITIONS.VIEW", 'A');
    }

    private static async Task GitAsync(string rota, string baslik)
    {
        try
        {
            await Shell.Current.GoToAsync(rota);
        }
        catch (Exception ex)
        {
            // A navigation failure becomes an alert titled after the target screen instead of an
            // unhandled exception.
            await Shell.Current.DisplayAlert(baslik, "Ekran açılamadı: " + ex.Message, "Tamam");
        }
    }

    [RelayCommand] private Task TalepOlustur() => GitAsync("talepolustur", "Talep Oluştur");
    [RelayCommand] private Task Taleplerim() => GitAsync("taleplerim", "Taleplerim");
    [RelayCommand] private Task Onaylar() => GitAsync("onaymerkezi", "Onay Merkezi");
}
