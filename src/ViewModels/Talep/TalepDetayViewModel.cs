/*
 * Loads one request's detail, its lines and the offers it received from the operations API
 * service, and lets the user rate an offer or send the request for approval. Shell navigation sets
 * TalepId from the "id" query parameter, and its change handler starts YukleAsync without awaiting
 * it. YukleAsync fills Talep, Satirlar and Teklifler, then raises change notices for the computed
 * flags. Both commands call YukleAsync again after a successful server call to refresh. All three
 * async methods share Yukleniyor as the busy flag and DurumMesaji as the error text.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;
using Microsoft.Maui.Controls;

namespace CYRIVIA.Mobile.ViewModels.Talep;

[QueryProperty(nameof(TalepId), "id")]
public partial class TalepDetayViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    [ObservableProperty] private int _talepId;
    [ObservableProperty] private TalepDetayM? _talep;
    [ObservableProperty] private bool _yukleniyor;
    [ObservableProperty] private string? _durumMesaji;
    [ObservableProperty] private bool _tekliflerVar;

    public bool DurumVar => !string.IsNullOrEmpty(DurumMesaji);
    /// <summary>
    /// Computed properties are not notified automatically, so YukleAsync raises their change
    /// notices after setting Talep. With no Talep loaded, GonderilebilirMi is false.
    /// </summary>
    public bool GonderilebilirMi => Talep?.Durum == 0;
    public bool RedVar => !string.IsNullOrEmpty(Talep?.RedNedeni);

    public ObservableCollection<TalepSatirM> Satirlar { get; } = new();

    // Talebe teklif veren firmaların teklifleri (yıldız puanı için).
    public ObservableCollection<TeklifOzetM> Teklifler { get; } = new();

    public TalepDetayViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    /// <summary>
    /// Only a real change triggers this, so setting the same id again does not reload. The task is
    /// discarded, and YukleAsync reports its own failures through DurumMesaji.
    /// </summary>
    partial void OnTalepIdChanged(int value) => _ = YukleAsync();
    /// <summary>
    /// DurumVar depends on DurumMesaji, so its change notice is raised here.
    /// </summary>
    partial void OnDurumMesajiChanged(string? value) => OnPropertyChanged(nameof(DurumVar));

    [RelayCommand]
    public async Task YukleAsync()
    {
        // Ids of zero or below load nothing and leave the previous state as it was.
        if (TalepId <= 0) return;
        try
        {
            Yukleniyor = true;
            DurumMesaji = null;
            var sonuc = await _operasyon.TalepDetayAsync(TalepId);
            if (!sonuc.BasariliMi || sonuc.Veri == null)
            {
                DurumMesaji = sonuc.Hata ?? "Talep yüklenemedi.";
                return;
            }

            Talep = sonuc.Veri;
            // The getter-only collection is refilled in place, so views bound to this instance
            // keep their binding.
            Satirlar.Clear();
            foreach (var s in sonuc.Veri.Satirlar) Satirlar.Add(s);
            OnPropertyChanged(nameof(GonderilebilirMi));
            OnPropertyChanged(nameof(RedVar));

            // Teklifleri ayrı çek; hata olursa teklif listesi boş kalır (panel görünmez).
            try
            {
                var tek = await _operasyon.TalepTeklifleriAsync(TalepId);
                Teklifler.Clear();
                if (tek.BasariliMi && tek.Veri != null)
                {
                    foreach (var t in tek.Veri) Teklifler.Add(t);
                }
                TekliflerVar = Teklifler.Count > 0;
            }
            catch
            {
                // Reports whatever remains in Teklifler, which depends on whether the exception
                // came before or after Clear.
                TekliflerVar = Teklifler.Count > 0;
            }
        }
        catch (Exception ex)
        {
            DurumMesaji = "Talep yüklenemedi: " + ex.Message;
        }
        finally
        {
            Yukleniyor = false;
        }
    }

    // Teklifi 1-5 yıldızla puanla (action sheet).
    [RelayCommand]
    private async Task PuanlaAsync(TeklifOzetM? teklif)
    {
        if (teklif == null) return;
        var page = Shell.Current;
        var secim = await page.DisplayActionSheet($"{teklif.Firma} — kaç yıldız?",
            "Vazgeç", null, "★", "★★", "★★★", "★★★★", "★★★★★");
        if (string.IsNullOrEmpty(secim) || secim == "Vazgeç") return;
        // The star count comes from the chosen label, so "★★★" gives 3. A dismissed sheet or
        // "Vazgeç" has already returned above.
        var yildiz = secim.Count(c => c == '★');

        // Choosing the cancel button "Notsuz Kaydet" yields no text, which saves the rating
        // without a note. The prompt is prefilled with the existing note.
        var not = await page.DisplayPromptAsync("Not (isteğe bağlı)",
            $"{teklif.Firma} teklifi için notunuz:", "Kaydet", "Notsuz Kaydet",
            maxLength: 500, initialValue: teklif.YildizNotu ?? "");

        try
        {
            Yukleniyor = true;
            var g = new TeklifPuanlaGovde
            {
                Yildiz = yildiz,
                Not = string.IsNullOrWhiteSpace(not) ? null : not,
            };
            var sonuc = await _operasyon.TeklifPuanlaAsync(teklif.Id, g);
            if (sonuc.BasariliMi)
            {
                await ToastHelper.Bilgi("Değerlendirmeniz kaydedildi: " + new string('★', yildiz));
                // Reloading re-fetches the offers so the new rating appears. YukleAsync clears
                // Yukleniyor in its own finally before this method's finally does.
                await YukleAsync();
            }
            else
            {
                DurumMesaji = sonuc.Hata ?? "Puanlama kaydedilemedi.";
            }
        }
        catch (Exception ex)
        {
            DurumMesaji = "Puanlama kaydedilemedi: " + ex.Message;
        }
        finally
        {
            Yukleniyor = false;
        }
    }

    [RelayCommand]
    private async Task GonderAsync()
    {
        // Sending is allowed only while the loaded request's Durum is 0.
        if (!GonderilebilirMi) return;
        var page = Shell.Current;
        var onay = await page.DisplayAlert("Onaya Gönder",
            Talep?.TalepNo + " onaya gönderilsin mi?", "Gönder", "Vazgeç");
        if (!onay) return;

        try
        {
            Yukleniyor = true;
            var sonuc = await _operasyon.TalepGonderAsync(TalepId);
            if (sonuc.BasariliMi)
            {
                await ToastHelper.Bilgi("Talep onaya gönderildi.");
                // Reloading refreshes Durum, which updates GonderilebilirMi so sending is not
                // offered again.
                await YukleAsync();
            }
            else
            {
                DurumMesaji = sonuc.Hata ?? "Gönderilemedi.";
            }
        }
        catch (Exception ex)
        {
            DurumMesaji = "Gönderilemedi: " + ex.Message;
        }
        finally
        {
            Yukleniyor = false;
        }
    }
}
