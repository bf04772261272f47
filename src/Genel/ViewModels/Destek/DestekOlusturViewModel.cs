/*
 * Collects a new IT or technical support request, submits it at most once per tap, then toasts the
 * returned request number and navigates back. An operation key from CyriviaApiClient is created
 * with the view model and sent with each submit. It is replaced only after a successful submit, so
 * retries after a failure reuse the same key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Genel.ViewModels.Destek;

/// <summary>
/// Destek Modülü Mobil Ekranı (Giriş Modülü): IT/Teknik talebi
/// oluşturma (§8.17.5). Gönderilen alanlar: Tip (IT/Teknik), Başlık,
/// Açıklama, Konum (opsiyonel), Öncelik.
/// Gönderen = giriş yapan personel. Talep merkezi havuza gider (8.17.6)
/// — başarıda toast + geri. İşlem Anahtarı ile tekrar-gönderim engelli.
/// </summary>
public partial class DestekOlusturViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;
    private readonly CyriviaApiClient _api;
    private string _islemAnahtari;

    public DestekOlusturViewModel(OperasyonApiServisi operasyon, CyriviaApiClient api)
    {
        _operasyon = operasyon;
        _api = api;
        _islemAnahtari = api.YeniIslemAnahtari();
    }

    /// <summary>
    /// ItSecili and TeknikSecili are derived from Tip, so changing Tip also raises their change
    /// notifications for the selector.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ItSecili), nameof(TeknikSecili))]
    private int _tip = 1; // 1 = IT, 2 = Teknik

    public bool ItSecili => Tip == 1;
    public bool TeknikSecili => Tip == 2;

    [ObservableProperty] private string _baslik = "";
    [ObservableProperty] private string _aciklama = "";
    [ObservableProperty] private string _konum = "";
    /// <summary>
    /// This is an index into Oncelikler and is sent unchanged as Oncelik; for example, picking
    /// Kritik sends 3.
    /// </summary>
    [ObservableProperty] private int _oncelikIndex = 1; // varsayılan: Normal

    public IReadOnlyList<string> Oncelikler { get; } =
        ["Düşük", "Normal", "Yüksek", "Kritik"];
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _hataMetni;

    /// <summary>Tip seçici: "2" → Teknik, diğerleri → IT.</summary>
    [RelayCommand]
    private void TipSec(string? tip)
    {
        // Any other input, including null, selects IT.
        Tip = tip == "2" ? 2 : 1;
    }

    [RelayCommand]
    private async Task KaydetAsync()
    {
        if (IsBusy)
        {
            return;
        }

        // This check runs before IsBusy is set, so an empty title never reaches the server.
        if (string.IsNullOrWhiteSpace(Baslik))
        {
            HataMetni = "Başlık gerekli — sorunu bir cümleyle özetleyin.";
            return;
        }

        try
        {
            IsBusy = true;
            HataMetni = null;

            // Blank optional text fields are sent as null; the title and any filled fields are
            // trimmed.
            var sonuc = await _operasyon.DestekOlusturAsync(
                new DestekOlusturGovde
                {
                    Tip = Tip,
                    Baslik = Baslik.Trim(),
                    Aciklama = string.IsNullOrWhiteSpace(Aciklama) ? null : Aciklama.Trim(),
                    Konum = string.IsNullOrWhiteSpace(Konum) ? null : Konum.Trim(),
                    Oncelik = OncelikIndex,
                },
                _islemAnahtari,
                CancellationToken.None);

            // A success without a payload is treated as a failure. The form and the operation key
            // stay as they are for a retry.
            if (!sonuc.BasariliMi || sonuc.Veri == null)
            {
                HataMetni = sonuc.Hata ?? "Talep gönderilemedi. Bağlantıyı kontrol edip tekrar deneyin.";
                return;
            }

            _islemAnahtari = _api.YeniIslemAnahtari(); // bu talep gönderildi → sıradaki için yeni
            await ToastHelper.Bilgi("Talebiniz alındı: " + sonuc.Veri.TalepNo);
            // Goes back to the previous page in the Shell navigation stack.
            await Shell.Current.GoToAsync(".."); // geri
        }
        catch (Exception ex)
        {
            HataMetni = "Hata: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
