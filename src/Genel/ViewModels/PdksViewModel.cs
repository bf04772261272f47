/*
 * Loads today's attendance record and the current month's summary from the operations API and
 * turns them into display strings and a three-state flag that picks which action button is shown.
 * YukleAsync fills today's fields, schedules the shift reminder from today's shift times, then
 * reloads the day rows and summary line. The start and end commands ask for confirmation, post the
 * punch, show the result as a toast and call YukleAsync again to refresh the state. Mesgul is the
 * shared busy flag: the commands refuse to start while it is set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels;

public partial class PdksViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    [ObservableProperty] private bool _mesgul;
    [ObservableProperty] private string? _durumMesaji;

    // Bugün
    [ObservableProperty] private string _girisMetni = "—";
    [ObservableProperty] private string _cikisMetni = "—";
    [ObservableProperty] private string? _vardiyaAdi;
    [ObservableProperty] private string? _gecUyarisi;
    [ObservableProperty] private string? _calismaMetni;
    /// <summary>true: giriş bekleniyor · false: girilmiş ya da açık gece, çıkış bekliyor · null: gün tamam.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BaslatGorunur), nameof(BitirGorunur), nameof(TamamlandiGorunur))]
    private bool? _girisBekleniyor = true;

    // Aylık özet
    public ObservableCollection<PdksGunSatiriM> Gunler { get; } = new();
    [ObservableProperty] private string _ozetMetni = "";
    // UI için güvenli görünürlükler.
    public bool BaslatGorunur => GirisBekleniyor == true;
    /// <summary>
    /// Exactly one of these three properties is true for any value of GirisBekleniyor.
    /// </summary>
    public bool BitirGorunur => GirisBekleniyor == false;
    public bool TamamlandiGorunur => GirisBekleniyor == null;

    private readonly PdksHatirlaticiServisi _hatirlatici;

    public PdksViewModel(OperasyonApiServisi operasyon, PdksHatirlaticiServisi hatirlatici)
    {
        _operasyon = operasyon;
        _hatirlatici = hatirlatici;
    }

    public async Task YukleAsync()
    {
        try
        {
            Mesgul = true;
            DurumMesaji = null;

            var bugun = await _operasyon.PdksBugunAsync();
            if (!bugun.BasariliMi || bugun.Veri == null)
            {
                DurumMesaji = bugun.Hata ?? "PDKS durumu yüklenemedi — bağlantıyı kontrol edin.";
                // On failure the start button is shown again, while the other text fields keep
                // whatever the previous load left in them.
                GirisBekleniyor = true;
                return;
            }

            var d = bugun.Veri;
            GirisMetni = d.GirisZamani?.ToString("HH:mm") ?? "—";
            CikisMetni = d.CikisZamani?.ToString("HH:mm") ?? "—";
            VardiyaAdi = d.VardiyaAdi;
            // A late value of 12 minutes shows "12 dk geç"; zero or negative values hide the
            // warning.
            GecUyarisi = d.GecDakika > 0 ? $"{d.GecDakika} dk geç" : null;
            // Hours are formatted with at most two decimals, so 7.5 shows as "7.5 saat" and 8 as
            // "8 saat".
            CalismaMetni = d.CalismaSaati > 0 ? $"{d.CalismaSaati:0.##} saat" : null;
            // An open overnight record always waits for an exit. Otherwise no entry gives true, an
            // entry without an exit gives false, and an entry with an exit gives null (day
            // complete).
            GirisBekleniyor = d.AcikGeceKaydi ? false : d.GirisZamani == null ? true : d.CikisZamani == null ? false : null;

            // Vardiya hatırlatıcısını bugünkü vardiyaya göre planla
            await _hatirlatici.PlanlaAsync(d.VardiyaBaslangic, d.VardiyaBitis, d.GirisZamani, d.CikisZamani != null);

            var simdi = DateTime.Now;
            var ozet = await _operasyon.PdksOzetAsync(simdi.Year, simdi.Month);
            // The list is cleared before the result is checked, so a failed summary leaves it
            // empty and keeps the old OzetMetni.
            Gunler.Clear();
            if (ozet.BasariliMi && ozet.Veri != null)
            {
                foreach (var g in ozet.Veri.Gunler)
                    Gunler.Add(g);
                // With 20 days, 152.5 hours and 2 late days this reads "<month>: 20 gün · 152.5
                // saat · 2 geç". The month name comes from the current culture, and the late part
                // is dropped when it is zero.
                OzetMetni = $"{simdi:MMMM}: {ozet.Veri.CalisilanGun} gün · {ozet.Veri.ToplamCalismaSaati:0.#} saat"
                          + (ozet.Veri.GecGun > 0 ? $" · {ozet.Veri.GecGun} geç" : "");
            }
        }
        catch (Exception ex)
        {
            // Exceptions leave all previously loaded values in place; only the status message
            // changes.
            DurumMesaji = "Hata: " + ex.Message;
        }
        finally
        {
            Mesgul = false;
        }
    }

    [RelayCommand]
    private async Task BaslatAsync()
    {
        // Ignores taps while a load or another punch is running.
        if (Mesgul) return;
        var onay = await Shell.Current.DisplayAlert("Vardiya Başlat",
            $"Vardiya başlangıç vuruşu yapılsın mı? (Saat: {DateTime.Now:HH:mm})", "Başlat", "Vazgeç");
        if (!onay) return;
        try
        {
            Mesgul = true;
            var sonuc = await _operasyon.PdksGirisAsync();
            // A server message wins over the default success text, and the API error wins over the
            // generic failure text.
            var mesaj = sonuc.BasariliMi ? sonuc.Veri?.Mesaj ?? "Vardiya başladı." : sonuc.Hata ?? "Vuruş yapılamadı.";
            await ToastHelper.Bilgi(mesaj);
        }
        catch (Exception ex)
        {
            await ToastHelper.Bilgi("Vuruş yapılamadı: " + ex.Message);
        }
        finally
        {
            Mesgul = false;
        }
        // Runs after finally has cleared Mesgul and reloads whether the punch succeeded or not, so
        // the buttons follow the server's view.
        await YukleAsync();
    }

    [RelayCommand]
    private async Task BitirAsync()
    {
        if (Mesgul) return;
        var onay = await Shell.Current.DisplayAlert("Vardiya Bitir",
            $"Vardiya bitiş vuruşu yapılsın mı? (Saat: {DateTime.Now:HH:mm})", "Bitir", "Vazgeç");
        if (!onay) return;
        try
        {
            Mesgul = true;
            var sonuc = await _operasyon.PdksCikisAsync();
            var mesaj = sonuc.BasariliMi ? sonuc.Veri?.Mesaj ?? "Vardiya bitti." : sonuc.Hata ?? "Vuruş yapılamadı.";
            await ToastHelper.Bilgi(mesaj);
        }
        catch (Exception ex)
        {
            await ToastHelper.Bilgi("Vuruş yapılamadı: " + ex.Message);
        }
        finally
        {
            Mesgul = false;
        }
        // Same refresh as after the start punch.
        await YukleAsync();
    }
}
