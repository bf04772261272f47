/*
 * Loads the user's purchase requests from OperasyonApiServisi and wraps each summary in a
 * TalepSatiri row for the list view, with commands to open, edit or delete a row. The Yukleniyor
 * flag is shared state: it blocks overlapping loads and feeds ListeBos. Edit and delete act only
 * on rows with status 0, and a delete always ends with a fresh load.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.ViewModels.Talep;

/// <summary>
/// "Taleplerim" sekmesi — satın alma taleplerini listeler.
/// </summary>
public partial class TaleplerimViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    public TaleplerimViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    [ObservableProperty] private bool _yukleniyor;
    [ObservableProperty] private string? _durumMesaji;   // yükleme hatası / sonuç yok

    /// <summary>Ham DurumMesaji doluluğu (CollectionView EmptyView tetiği için).</summary>
    public bool DurumVar => !string.IsNullOrEmpty(DurumMesaji);

    /// <summary>Yükleme tamam VE liste boş — "talebin yok" kartını gösterir.</summary>
    public bool ListeBos => !Yukleniyor && Talepler.Count == 0;

    public ObservableCollection<TalepSatiri> Talepler { get; } = new();

    /// <summary>
    /// DurumVar has no backing field, so its change must be raised whenever DurumMesaji changes, or
    /// the EmptyView trigger would go stale.
    /// </summary>
    partial void OnDurumMesajiChanged(string? value) => OnPropertyChanged(nameof(DurumVar));

    [RelayCommand]
    public async Task YukleAsync()
    {
        if (Yukleniyor) return;   // yenileme göstergesi açılınca komut yeniden çağrılır
        try
        {
            Yukleniyor = true;
            DurumMesaji = null;

            var sonuc = await _operasyon.TaleplerimAsync(0, 50);
            // On failure the method returns before clearing, so a failed refresh keeps the rows
            // already shown, and finally still resets Yukleniyor.
            if (!sonuc.BasariliMi || sonuc.Veri is null)
            {
                DurumMesaji = sonuc.Hata ?? "Sunucuya ulaşılamadı.";
                return;
            }

            Talepler.Clear();
            foreach (var m in sonuc.Veri)
                Talepler.Add(new TalepSatiri(m));
        }
        catch (Exception ex)
        {
            DurumMesaji = "Liste yüklenemedi: " + ex.Message;
        }
        finally
        {
            Yukleniyor = false;
            // ListeBos depends on Yukleniyor and Talepler.Count, and neither the generated setter
            // nor the collection raises it, so it is announced here once loading has settled.
            OnPropertyChanged(nameof(ListeBos));
        }
    }

    [RelayCommand]
    private async Task DetayAsync(TalepSatiri? satir)
    {
        if (satir is null) return;
        try
        {
            // The row id travels as the id query parameter of the talepdetay route, and navigation
            // errors are shown in an alert instead of propagating.
            await Shell.Current.GoToAsync($"talepdetay?id={satir.Id}");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Talep", "Ekran açılamadı: " + ex.Message, "Tamam");
        }
    }

    [RelayCommand]
    private async Task DuzenleAsync(TalepSatiri? satir)
    {
        if (satir is null || !satir.TaslakMi) return;   // yalnızca Taslak düzenlenebilir
        try
        {
            await Shell.Current.GoToAsync($"talepolustur?duzenle={satir.Id}");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Taslağı Düzenle", "Ekran açılamadı: " + ex.Message, "Tamam");
        }
    }

    [RelayCommand]
    private async Task SilAsync(TalepSatiri? satir)
    {
        if (satir is null || !satir.TaslakMi) return;   // yalnızca Taslak silinebilir

        if (!await Shell.Current.DisplayAlert("Taslağı Sil",
                $"{satir.TalepNo} silinsin mi? (Bu işlem geri alınamaz.)", "Sil", "Vazgeç"))
            return;

        var sonuc = await _operasyon.TalepSilAsync(satir.Id);
        // Success and failure both go through the same informational toast; only the message
        // differs.
        await ToastHelper.Bilgi(sonuc.BasariliMi
            ? $"{satir.TalepNo} silindi."
            : sonuc.Hata ?? "Taslak silinemedi (durumu değişmiş olabilir).");

        // Reloads whether or not the delete succeeded, so a row whose status changed on the server
        // is refreshed too.
        await YukleAsync();
    }
}

/// <summary>Liste satırı görünüm modeli — <see cref="TalepOzetiM"/>'den türetilir.</summary>
public sealed class TalepSatiri
{
    public TalepSatiri(TalepOzetiM m)
    {
        Id = m.Id;
        TalepNo = m.TalepNo;
        Tarih = m.Tarih;
        DurumMetni = m.DurumMetni;
        OncelikMetni = m.OncelikMetni;
        SatirSayisi = m.SatirSayisi;
        TahminiToplam = m.TahminiToplam;
        RedNedeni = m.RedNedeni;

        // Durum rozet renkleri: Taslak=#74777F, Gönderildi=#1565C0, Onaylandı=#2E7D32, Reddedildi=#C62828.
        RozetRenk = m.Durum switch
        {
            0 => "#74777F",
            1 => "#1565C0",
            2 => "#2E7D32",
            3 => "#C62828",
            5 => "#6A1B9A",
            _ => "#74777F"
        };
        // Only status 0 counts as a draft, and this flag gates the edit and delete commands, while
        // status 5 and unknown statuses only affect the badge colour, with unknown ones falling
        // back to the status 0 colour.
        TaslakMi = m.Durum == 0;
    }

    public int Id { get; }
    public string TalepNo { get; }
    public DateTime Tarih { get; }
    public string DurumMetni { get; }
    public string OncelikMetni { get; }
    public int SatirSayisi { get; }
    public decimal TahminiToplam { get; }
    public string? RedNedeni { get; }
    public string RozetRenk { get; }
    public bool TaslakMi { get; }
    public bool RedVar => !string.IsNullOrEmpty(RedNedeni);
    /// <summary>
    /// For SatirSayisi 3 and TahminiToplam 1234.5, the text ends with "· 3 satır · ~1,234.50 ₺"
    /// under an English culture, since N2 follows the current culture; a total of 0 or less drops
    /// the amount part.
    /// </summary>
    public string AltMetin => $"{Tarih:dd.MM.yyyy} · {SatirSayisi} satır" +
                              (TahminiToplam > 0 ? $" · ~{TahminiToplam:N2} ₺" : "");
}
