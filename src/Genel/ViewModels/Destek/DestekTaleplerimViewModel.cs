/*
 * Fetches support requests from the operations API (arguments 0 and 50) into an observable list
 * and sets a status text for errors or empty results. Any request can be closed after a
 * confirmation prompt. YukleAsync is the only load path: the refresh command and KapatAsync both
 * call it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels.Destek;

/// <summary>Taleplerim — gönderilen destek talepleri. Çözülmüş bir destek talebi mobilde "Kapat" ile
/// sonlandırılabilir.</summary>
public partial class DestekTaleplerimViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _durumMetni;

    public ObservableCollection<DestekSatiri> Talepler { get; } = new();

    public DestekTaleplerimViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    public async Task YukleAsync()
    {
        // A call made while a load is running returns at once, so overlapping refreshes are
        // dropped.
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            DurumMetni = null;
            ApiSonuc<List<DestekOzetiM>> r = await _operasyon.DestekTaleplerimAsync(0, 50);
            // The list is cleared before the success check, so a failed load shows the error text
            // over an empty list instead of stale rows.
            Talepler.Clear();
            if (!r.BasariliMi || r.Veri is null)
            {
                DurumMetni = r.Hata ?? "Talepler yüklenemedi. Bağlantıyı kontrol edin.";
                return;
            }
            foreach (DestekOzetiM m in r.Veri)
            {
                Talepler.Add(new DestekSatiri { Ozet = m });
            }
            if (Talepler.Count == 0)
            {
                DurumMetni = "Henüz destek talebiniz yok.";
            }
        }
        catch (Exception ex)
        {
            DurumMetni = "Hata: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // IsRefreshing is reset on every outcome, including exceptions, so the pull-to-refresh
            // indicator always stops.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private Task Yenile() => YukleAsync();

    [RelayCommand]
    private async Task KapatAsync(DestekSatiri satir)
    {
        bool cevap = await Shell.Current.DisplayAlert(
            "Talebi Kapat",
            $"{satir.Ozet.TalepNo} — çözümü onaylayıp talebi kapatıyor musunuz?",
            "Kapat", "Vazgeç");
        if (!cevap) return;

        ApiSonuc<DestekIslemSonuc> r = await _operasyon.DestekKapatAsync(satir.Ozet.Id);
        if (r.BasariliMi)
        {
            await ToastHelper.Bilgi("Talep kapatıldı — teşekkürler.");
        }
        else
        {
            await ToastHelper.Bilgi(r.Hata ?? "Talep kapatılamadı.");
        }
        // Reloads whether closing succeeded or failed, so the list reflects the server's current
        // state.
        await YukleAsync();
    }
}
