/*
 * Backs the support team's two lists: open unassigned requests and the member's own claimed queue.
 * YukleAsync fetches both lists from OperasyonApiServisi one after the other and rebuilds both
 * collections, wrapping each summary in a DestekSatiri for display. The claim and resolve commands
 * each make one server call, show a toast with the outcome, then call YukleAsync again so both
 * lists follow the server's current state. IsBusy keeps loads from overlapping.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels.Destek;

/// <summary>
/// Destek Modülü Mobil Ekranı (Operasyon / Teknik tarafı): destek
/// ekibi üyesinin iki sekmesi (§8.17.7):
///   • Bekleyen Havuz  — açık ATANMAMIŞ talepler (ortak havuz); "Üstlen".
///   • Üstlendiklerim  — bu üyenin üzerindeki açık çalışma kuyruğu; "Çözüldü".
/// Üstlenme ve çözüm talep sahibine bildirilir.
/// </summary>
public partial class DestekHavuzViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    public DestekHavuzViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    public ObservableCollection<DestekSatiri> Bekleyenler { get; } = new();
    public ObservableCollection<DestekSatiri> Ustlendiklerim { get; } = new();

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _durumMetni;
    [ObservableProperty] private bool _ustlendiklerimVar;

    public async Task YukleAsync()
    {
        // A call made while a load is running returns at once instead of starting a parallel
        // fetch.
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            DurumMetni = null;

            var havuz = await _operasyon.DestekHavuzAsync(CancellationToken.None);
            var bende = await _operasyon.DestekUstlendiklerimAsync(CancellationToken.None);

            // Both collections are cleared only after both requests have returned, so the previous
            // rows stay visible during the fetch.
            Bekleyenler.Clear();
            Ustlendiklerim.Clear();
            // When both requests fail, the lists stay empty and only the pool error or a fallback
            // text is shown. A single success is enough to fill its list, and a null payload
            // counts as empty.
            if (!havuz.BasariliMi && !bende.BasariliMi)
            {
                DurumMetni = havuz.Hata ?? "Havuz yüklenemedi. Bağlantıyı kontrol edin.";
                return;
            }
            foreach (var t in havuz.Veri ?? new List<DestekOzetiM>())
            {
                Bekleyenler.Add(new DestekSatiri { Ozet = t });
            }
            foreach (var t in bende.Veri ?? new List<DestekOzetiM>())
            {
                Ustlendiklerim.Add(new DestekSatiri { Ozet = t });
            }
            UstlendiklerimVar = Ustlendiklerim.Count > 0;

            // With exactly one failure, the rows of the successful list remain and the error text
            // comes from the pool result first, then the claimed one. The friendly empty message
            // appears only when both requests succeeded with no rows.
            if (!havuz.BasariliMi || !bende.BasariliMi)
            {
                DurumMetni = havuz.Hata ?? bende.Hata;
            }
            else if (Bekleyenler.Count == 0 && Ustlendiklerim.Count == 0)
            {
                DurumMetni = "Bekleyen destek talebi yok — her şey yolunda 👍";
            }
        }
        catch (Exception ex)
        {
            DurumMetni = "Hata: " + ex.Message;
        }
        finally
        {
            // IsRefreshing is cleared as well, so a refresh indicator bound to it stops whichever
            // way the load ended.
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private Task Yenile() => YukleAsync();

    /// <summary>Atanmamış havuz talebini üstlen.</summary>
    [RelayCommand]
    private async Task UstlenAsync(DestekSatiri satir)
    {
        var sonuc = await _operasyon.DestekUstlenAsync(satir.Ozet.Id, CancellationToken.None);
        if (sonuc.BasariliMi)
        {
            await ToastHelper.Bilgi(satir.Ozet.TalepNo + " üstlenildi — talep sahibine bildirildi.");
        }
        else
        {
            await ToastHelper.Bilgi(sonuc.Hata ?? "Talebi başka bir kullanıcı üstlenmiş.");
        }
        // The lists are reloaded even on failure, so a request claimed by someone else drops out
        // of the pool.
        await YukleAsync();
    }

    /// <summary>
    /// Çözüldü: destek notu (isteğe bağlı) → kapatma.
    /// Vazgeç kapatmaz. (Atanmış kuyruğun ana eylemi.)
    /// </summary>
    [RelayCommand]
    private async Task CozAsync(DestekSatiri satir)
    {
        var not = await Shell.Current.DisplayPromptAsync(
            "Çözüldü İşaretle",
            satir.Ozet.TalepNo + " — ne yapıldı? (isteğe bağlı)",
            "Çözüldü",
            "Vazgeç",
            maxLength: 1000,
            placeholder: "Örn: toner değişti");
        // A null result means the prompt was cancelled. An empty text still resolves the request,
        // just without a note.
        if (not == null) return; // Vazgeç

        // A blank or whitespace-only note is sent as null; any other note is trimmed first.
        var sonuc = await _operasyon.DestekCozAsync(
            satir.Ozet.Id, string.IsNullOrWhiteSpace(not) ? null : not.Trim(),
            CancellationToken.None);
        if (sonuc.BasariliMi)
        {
            await ToastHelper.Bilgi("Talep çözüldü olarak işaretlendi — sahibine bildirildi.");
        }
        else
        {
            await ToastHelper.Bilgi(sonuc.Hata ?? "Talep çözülemedi (durumu değişmiş olabilir).");
        }
        await YukleAsync();
    }
}

/// <summary>Tek destek satırı — renkli göstergeler + türev alanlar.</summary>
public sealed class DestekSatiri
{
    public required DestekOzetiM Ozet { get; init; }

    /// <summary>
    /// Maps the status code to a badge color. Any code outside 0–3 gets the grey of the closed
    /// state.
    /// </summary>
    public string RozetRenk => Ozet.Durum switch
    {
        0 => "#E65100",              // Bekliyor — turuncu
        1 or 2 => "#1565C0",         // Atanmış / Süreçte — mavi
        3 => "#2E7D32",              // Çözüldü — yeşil
        _ => "#757575",              // Kapalı
    };
    /// <summary>
    /// Only Tip 1 gets the IT icon; every other value shows the technical one.
    /// </summary>
    public string TipIkon => Ozet.Tip == 1 ? "💻" : "🔧"; // 💻 IT / 🔧 Teknik
    public bool KapatGorunur => Ozet.Durum == 3;
    public bool AtananGorunur => !string.IsNullOrWhiteSpace(Ozet.AtananAd);
    public bool CozumNotuGorunur => !string.IsNullOrWhiteSpace(Ozet.CozumNotu);
    /// <summary>
    /// The time is converted to device local time, then formatted as day.month.year and 24-hour
    /// hours:minutes.
    /// </summary>
    public string TarihMetni => Ozet.Tarih.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
}
