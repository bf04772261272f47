/*
 * Loads pending purchase requisitions into an observable list and lets the user approve or reject
 * one. Each decision first asks for confirmation or a reason, calls the operations service, shows
 * the outcome as a toast and then reloads the list. Loading is guarded by IsBusy and reports
 * failures and an empty result through DurumMetni instead of throwing. Each row wraps the raw
 * service record in OnaySatiri, which turns priority, date and totals into display strings.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels;

/// <summary>Onay Merkezi — onay bekleyen satınalma talepleri. Onayla/Reddet
/// doğrudan talebe karar uygular, sonuç kullanıcıya bildirilir ve liste yenilenir.</summary>
public partial class OnayMerkeziViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _durumMetni;

    public ObservableCollection<OnaySatiri> Bekleyenler { get; } = new();

    public OnayMerkeziViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    public async Task YukleAsync()
    {
        // A call made while a load is running returns at once without loading, including the
        // reload after a decision.
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            DurumMetni = null;

            ApiSonuc<List<OnayBekleyenM>> sonuc = await _operasyon.OnayBekleyenlerAsync();

            // Cleared before the success check, so a failed load leaves an empty list with only
            // the status text visible.
            Bekleyenler.Clear();
            if (!sonuc.BasariliMi || sonuc.Veri == null)
            {
                // The service's own error text wins; the generic connection message is used only
                // when it supplies none.
                DurumMetni = sonuc.Hata ?? "Bekleyen talepler yüklenemedi. Bağlantıyı kontrol edin.";
                return;
            }

            foreach (OnayBekleyenM o in sonuc.Veri)
                Bekleyenler.Add(new OnaySatiri { Ozet = o });

            if (Bekleyenler.Count == 0)
                DurumMetni = "Onay bekleyen talep yok 👍";
        }
        catch (Exception ex)
        {
            DurumMetni = "Hata: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Reset on every path, including the early return on failure, so a pull-to-refresh
            // spinner always stops.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private Task Yenile() => YukleAsync();

    /// <summary>Talebi onayla — onay sorulur, sonuç bildirilir ve liste yenilenir.</summary>
    [RelayCommand]
    private async Task OnaylaAsync(OnaySatiri satir)
    {
        bool onay = await Shell.Current.DisplayAlert(
            "Talebi Onayla",
            $"{satir.Ozet.TalepNo} — {satir.Ozet.TalepEden} ({satir.Ozet.Departman}) onaylansın mı?",
            "Onayla", "Vazgeç");
        if (!onay) return;

        // The request is sent by Id, while TalepNo is only used in the messages.
        ApiSonuc<DestekIslemSonuc> sonuc = await _operasyon.TalepOnaylaAsync(satir.Ozet.Id);
        string mesaj = sonuc.BasariliMi
            ? satir.Ozet.TalepNo + " onaylandı — talep sahibine bildirildi."
            : sonuc.Hata ?? "Talep onaylanamadı (durumu değişmiş olabilir).";
        await ToastHelper.Bilgi(mesaj);
        // The list is reloaded whether the approval succeeded or not, so a request already decided
        // elsewhere drops out.
        await YukleAsync();
    }

    /// <summary>Red gerekçesi ZORUNLU — gerekçesiz red kabul edilmez.</summary>
    [RelayCommand]
    private async Task ReddetAsync(OnaySatiri satir)
    {
        string? gerekce = await Shell.Current.DisplayPromptAsync(
            "Talebi Reddet",
            $"{satir.Ozet.TalepNo} — red gerekçesi (zorunlu):",
            accept: "Reddet", cancel: "Vazgeç",
            placeholder: "Örn: bütçe dışı", maxLength: 500);

        // A null result means the prompt was cancelled; an empty or blank answer means Reddet was
        // pressed without text.
        if (gerekce == null) return; // Vazgeç
        if (string.IsNullOrWhiteSpace(gerekce))
        {
            await ToastHelper.Bilgi("Red gerekçesi zorunludur.");
            return;
        }

        // The reason is trimmed before sending, so "  bütçe dışı " arrives as "bütçe dışı".
        ApiSonuc<DestekIslemSonuc> sonuc = await _operasyon.TalepReddetAsync(satir.Ozet.Id, gerekce.Trim());
        string mesaj = sonuc.BasariliMi
            ? satir.Ozet.TalepNo + " reddedildi — gerekçe talep sahibine iletildi."
            : sonuc.Hata ?? "Talep reddedilemedi (durumu değişmiş olabilir).";
        await ToastHelper.Bilgi(mesaj);
        await YukleAsync();
    }
}

/// <summary>Onay listesindeki bir bekleyen talep satırı — öncelik/tarih/özet ham değerlerini
/// gösterim metinlerine çevirir.</summary>
public sealed class OnaySatiri
{
    /// <summary>
    /// Must be set when the row is created; every display property below is computed from it on
    /// each read and raises no change notifications.
    /// </summary>
    public required OnayBekleyenM Ozet { get; init; }

    /// <summary>Öncelik rengi: 0 Düşük gri · 1 Normal mavi · 2 Yüksek turuncu · 3 Acil kırmızı.</summary>
    public string OncelikRenk => Ozet.Oncelik switch
    {
        3 => "#C62828",   // Acil
        2 => "#E65100",   // Yüksek
        0 => "#757575",   // Düşük
        _ => "#1565C0",   // Normal (ve beklenmedik değerler)
    };

    /// <summary>
    /// The dots are literal separators, giving a zero-padded day and month with a four-digit year.
    /// </summary>
    public string TarihMetni => Ozet.Tarih.ToString("dd.MM.yyyy");

    /// <summary>"{talep eden} · {departman} · {N} satır · ~{tutar} ₺" — tahmini toplam 0 ise ibaresi yok.</summary>
    public string OzetSatiri =>
        $"{Ozet.TalepEden} · {Ozet.Departman} · {Ozet.SatirSayisi} satır"
        + (Ozet.TahminiToplam > 0 ? $" · ~{Ozet.TahminiToplam:N2} ₺" : "");

    /// <summary>Amaç boşsa kartta gösterilmez.</summary>
    public bool AmacGorunur => !string.IsNullOrWhiteSpace(Ozet.Amac);
}
