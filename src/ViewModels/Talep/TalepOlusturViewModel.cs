/*
 * Holds the editable state of one purchase requisition and drives TalepOlusturPage, which binds to
 * the public properties and commands here. Lines live in Satirlar as TaslakSatir objects; on save
 * they are mapped to TalepSatirM bodies, and a loaded draft is mapped back the other way.
 * _taslakId decides the save path: 0 creates through TalepOlusturAsync, while any other value
 * updates that draft. Sending for approval runs only after that save succeeds. Mesgul is set by
 * draft loading, link import and saving, and KaydetAsync refuses to start while it is set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.ViewModels.Talep;

/// <summary>
/// Talep oluşturma / taslak düzenleme (TalepOlusturPage ViewModel'i). Satırlar ürün aramasından,
/// serbest yazılarak ya da panodaki linkten eklenir; taslak kaydedilir ya da kaydedilip onaya gönderilir.
/// Yeni talepte İşlem Anahtarı kayıt başarılı olana dek aynı kalır (tekrar-gönderim engelli).
/// </summary>
[QueryProperty(nameof(DuzenleId), "duzenle")]
public partial class TalepOlusturViewModel : ObservableObject
{
    private readonly OperasyonApiServisi _operasyon;
    /// <summary>
    /// Taken from the API at construction and passed only to TalepOlusturAsync; updates of an
    /// existing draft never use it.
    /// </summary>
    private string _islemAnahtari;
    /// <summary>
    /// Lets each new keystroke cancel the previous debounced search, so only the latest search may
    /// fill AramaSonuclari.
    /// </summary>
    private CancellationTokenSource? _aramaCts;
    /// <summary>
    /// Once this is non-zero, every save updates this draft instead of creating a new one.
    /// </summary>
    private int _taslakId; // kaydedilen / düzenlenen taslak; 0 = henüz kaydedilmedi

    public TalepOlusturViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
        _islemAnahtari = operasyon.Api.YeniIslemAnahtari();
        // ObservableCollection changes do not notify properties derived from Count, so SatirYok
        // and AramaSonucuVar are raised by hand here.
        Satirlar.CollectionChanged += (_, _) => OnPropertyChanged(nameof(SatirYok));
        AramaSonuclari.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AramaSonucuVar));
    }

    /// <summary>Düzenlenen taslağın kimliği (<c>duzenle</c> sorgusu); 0 = yeni talep.</summary>
    [ObservableProperty] private int _duzenleId;
    [ObservableProperty] private string _baslikMetni = "Yeni Talep";
    [ObservableProperty] private bool _mesgul;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(DurumVar))] private string? _durumMesaji;
    [ObservableProperty] private bool _hataVar;

    public bool DurumVar => !string.IsNullOrEmpty(DurumMesaji);

    [ObservableProperty] private string _aramaMetni = "";
    public ObservableCollection<BarkodCozumu> AramaSonuclari { get; } = new();
    public bool AramaSonucuVar => AramaSonuclari.Count > 0;

    [ObservableProperty] private string _serbestAd = "";
    public ObservableCollection<BirimOzet> Birimler { get; } = new();
    [ObservableProperty] private BirimOzet? _serbestBirim;

    public ObservableCollection<TaslakSatir> Satirlar { get; } = new();
    public bool SatirYok => Satirlar.Count == 0;

    /// <summary>
    /// The order matters, because the selected index itself is saved as the priority.
    /// </summary>
    public IReadOnlyList<string> OncelikSecenekleri { get; } = ["Düşük", "Normal", "Yüksek", "Acil"];
    [ObservableProperty] private int _oncelikIndex = 1; // varsayılan: Normal
    [ObservableProperty] private DateTime _gerekenTarih = DateTime.Today;
    [ObservableProperty] private string _amac = "";

    /// <summary>
    /// Sets HataVar before the message, so the status strip's error triggers already hold the new
    /// state when DurumMesaji changes. Durum(null) hides the strip, because DurumVar is false for a
    /// null message.
    /// </summary>
    private void Durum(string? mesaj, bool hata = false)
    {
        HataVar = hata;
        DurumMesaji = mesaj;
    }

    /// <summary>Birim listesi (serbest / link satırları ve satır ekranı için) bir kez yüklenir.</summary>
    public async Task BirimleriYukleAsync()
    {
        // Loads once per view model instance; because the view model is transient, each new visit
        // to the page loads the list again.
        if (Birimler.Count > 0) return;
        var s = await _operasyon.BirimlerAsync();
        if (!s.BasariliMi || s.Veri is null)
        {
            Durum(s.Hata ?? "Birimler yüklenemedi.", true);
            return;
        }
        foreach (var b in s.Veri) Birimler.Add(b);
        // Picks the first unit only when no free-line unit is chosen yet, so an earlier choice is
        // kept.
        SerbestBirim ??= Birimler.FirstOrDefault();
    }

    partial void OnDuzenleIdChanged(int value)
    {
        // Copying the id here makes the first save update the loaded draft. The load itself runs
        // fire-and-forget and reports its own errors through Durum.
        _taslakId = value;
        _ = TaslakYukleAsync();
    }

    private async Task TaslakYukleAsync()
    {
        // A query value of 0 or less means a new requisition, so there is nothing to load.
        if (DuzenleId <= 0) return;
        try
        {
            Mesgul = true;
            var s = await _operasyon.TalepDetayAsync(DuzenleId);
            if (!s.BasariliMi || s.Veri is null)
            {
                Durum(s.Hata ?? "Taslak yüklenemedi.", true);
                return;
            }
            var t = s.Veri;
            BaslikMetni = "Taslak · " + t.TalepNo;
            // The stored priority is used directly as the picker index.
            OncelikIndex = t.Oncelik;
            GerekenTarih = t.GerekenTarih ?? DateTime.Today;
            Amac = t.Amac ?? "";
            // Clears the list first, so a reload replaces the existing lines instead of appending
            // to them.
            Satirlar.Clear();
            foreach (var m in t.Satirlar) Satirlar.Add(TaslakSatiri(m));
        }
        catch (Exception ex)
        {
            Durum("Taslak yüklenemedi: " + ex.Message, true);
        }
        finally
        {
            Mesgul = false;
        }
    }

    // --- Ürün arama: 300 ms debounce; barkoda benzeyen metin barkod olarak çözülür ---

    partial void OnAramaMetniChanged(string value) => _ = AraDebounceAsync(value ?? "");

    /// <summary>
    /// Runs on every AramaMetni change, including the reset done by UrunSec.
    /// </summary>
    private async Task AraDebounceAsync(string metin)
    {
        // Cancelling the previous token makes its pending Task.Delay throw, so only a pause of 300
        // ms reaches the API. For example, typing "vi" and then quickly "vid" drops the "vi"
        // search.
        _aramaCts?.Cancel();
        var cts = _aramaCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(300, cts.Token);
            metin = metin.Trim();
            var sonuclar = new List<BarkodCozumu>();
            // Eight or more digits are treated as a barcode: "12345678" goes to BarkodAsync, while
            // "1234567" or "vida" goes to the 20-result product search. A single character matches
            // neither branch, so the results are cleared.
            if (metin.Length >= 8 && metin.All(char.IsDigit))
            {
                var b = await _operasyon.BarkodAsync(metin, ct: cts.Token);
                if (b.BasariliMi && b.Veri is not null) sonuclar.Add(b.Veri);
            }
            else if (metin.Length >= 2)
            {
                var u = await _operasyon.UrunAraAsync(metin, 20, ct: cts.Token);
                if (u.BasariliMi && u.Veri is not null) sonuclar.AddRange(u.Veri);
            }
            // A newer search may have started while this one was awaiting. Checking the token
            // keeps stale results from overwriting newer ones.
            if (cts.IsCancellationRequested) return;

            AramaSonuclari.Clear();
            foreach (var s in sonuclar) AramaSonuclari.Add(s);
        }
        catch (OperationCanceledException)
        {
            // Yeni tuşlama geldi; sessiz.
        }
        catch
        {
            // Sessiz: arama yardımcıdır, sonuç listesi olduğu gibi kalır.
        }
    }

    [RelayCommand]
    private void UrunSec(BarkodCozumu? urun)
    {
        if (urun is null) return;
        Satirlar.Add(new TaslakSatir
        {
            ProductId = urun.Id,
            Ad = urun.Ad,
            Kod = urun.Kod,
            UnitId = urun.TemelBirimId,
            BirimKodu = urun.TemelBirimKodu,
        });
        // Clearing the text starts another debounced search. With empty text it finds nothing and
        // clears the results again.
        AramaMetni = "";
        AramaSonuclari.Clear();
        Durum(null);
    }

    [RelayCommand]
    private void SerbestEkle()
    {
        // A free line needs a non-blank name and a chosen unit; it gets no ProductId and no code.
        var ad = SerbestAd.Trim();
        if (ad.Length == 0 || SerbestBirim is null)
        {
            Durum("Serbest satır için ad yazın ve birim seçin.", true);
            return;
        }
        Satirlar.Add(new TaslakSatir { Ad = ad, UnitId = SerbestBirim.Id, BirimKodu = SerbestBirim.Kod });
        SerbestAd = "";
        Durum(null);
    }

    [RelayCommand]
    private async Task LinktenEkleAsync()
    {
        // Only an absolute http or https URL on the clipboard is accepted. An empty clipboard
        // makes TryCreate fail and shows the hint.
        var metin = (await Clipboard.Default.GetTextAsync())?.Trim();
        if (!Uri.TryCreate(metin, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
        {
            Durum("Panoda link yok — önce ürünün linkini kopyalayın.", true);
            return;
        }
        try
        {
            Mesgul = true;
            var s = await _operasyon.LinkOnizlemeAsync(metin!);
            if (!s.BasariliMi || s.Veri is null)
            {
                Durum(s.Hata ?? "Link okunamadı.", true);
                return;
            }
            // Uses the free-line unit, or else the first loaded unit. If no units are loaded, the
            // line gets UnitId 0 and an empty unit code.
            var birim = SerbestBirim ?? Birimler.FirstOrDefault();
            Satirlar.Add(new TaslakSatir
            {
                Ad = string.IsNullOrWhiteSpace(s.Veri.Baslik) ? metin! : s.Veri.Baslik,
                ProductUrl = string.IsNullOrEmpty(s.Veri.Url) ? metin : s.Veri.Url,
                GorselUrl = s.Veri.GorselUrl,
                TahminiBirimFiyat = s.Veri.Fiyat,
                UnitId = birim?.Id ?? 0,
                BirimKodu = birim?.Kod ?? "",
            });
            Durum(null);
        }
        catch (Exception ex)
        {
            Durum("Link okunamadı: " + ex.Message, true);
        }
        finally
        {
            Mesgul = false;
        }
    }

    [RelayCommand]
    private void SatirSil(TaslakSatir? satir)
    {
        if (satir is not null) Satirlar.Remove(satir);
    }

    /// <summary>Satır ekranı aynı <see cref="TaslakSatir"/> nesnesini düzenler.</summary>
    [RelayCommand]
    private async Task SatirAcAsync(TaslakSatir? satir)
    {
        if (satir is null) return;
        try
        {
            // Shell query parameters passed as objects hand over this TaslakSatir instance itself
            // rather than a string copy.
            await Shell.Current.GoToAsync("talepsatir", new ShellNavigationQueryParameters
            {
                { "Satir", satir },
                { "Birimler", Birimler },
            });
        }
        catch (Exception ex)
        {
            Durum("Satır ekranı açılamadı: " + ex.Message, true);
        }
    }

    [RelayCommand]
    private Task Kaydet() => KaydetAsync(gonder: false);

    [RelayCommand]
    private Task KaydetVeGonder() => KaydetAsync(gonder: true);

    private async Task KaydetAsync(bool gonder)
    {
        // A second tap during a save, draft load or link import is ignored.
        if (Mesgul) return;
        if (Satirlar.Count == 0)
        {
            Durum("Talep boş — en az bir satır ekleyin.", true);
            return;
        }

        try
        {
            Mesgul = true;
            Durum(null);
            var govde = new TalepOlusturGovde
            {
                Oncelik = OncelikIndex,
                GerekenTarih = GerekenTarih,
                Amac = string.IsNullOrWhiteSpace(Amac) ? null : Amac.Trim(),
                Satirlar = Satirlar.Select(SatirM).ToList(),
            };

            // An existing draft is updated in place, and the operation key is not involved.
            if (_taslakId > 0)
            {
                var g = await _operasyon.TalepGuncelleAsync(_taslakId, govde);
                if (!g.BasariliMi)
                {
                    Durum(g.Hata ?? "Taslak kaydedilemedi.", true);
                    return;
                }
            }
            else
            {
                var o = await _operasyon.TalepOlusturAsync(govde, _islemAnahtari);
                if (!o.BasariliMi || o.Veri is null)
                {
                    Durum(o.Hata ?? "Talep kaydedilemedi. Bağlantıyı kontrol edip tekrar deneyin.", true);
                    return;
                }
                _islemAnahtari = _operasyon.Api.YeniIslemAnahtari(); // bu kayıt tamam → sıradaki için yeni
                _taslakId = o.Veri.Id; // gönderim başarısız olursa tekrar denemede aynı taslak güncellenir
                BaslikMetni = "Taslak · " + o.Veri.TalepNo;
            }

            if (gonder)
            {
                // By now _taslakId holds either the edited draft or the one just created.
                var s = await _operasyon.TalepGonderAsync(_taslakId);
                if (!s.BasariliMi)
                {
                    // The draft is already saved at this point, so the message says so and the
                    // screen stays open.
                    Durum("Taslak kaydedildi ama onaya gönderilemedi: " + (s.Hata ?? "bağlantı hatası"), true);
                    return;
                }
            }

            Durum(gonder ? "Talep onaya gönderildi." : "Taslak kaydedildi.");
            // Only a fully successful run reaches this point. It shows the message as a toast and
            // navigates back, whereas every failure returns early and leaves the screen open with
            // its error.
            await ToastHelper.Bilgi(DurumMesaji!);
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Durum("Hata: " + ex.Message, true);
        }
        finally
        {
            Mesgul = false;
        }
    }

    // --- TaslakSatir/TaslakAday ⇄ TalepSatirM/TalepAdayM ---

    private static TalepSatirM SatirM(TaslakSatir s) => new()
    {
        ProductId = s.ProductId,
        Ad = s.Ad,
        Kod = string.IsNullOrEmpty(s.Kod) ? null : s.Kod,
        Marka = s.Marka,
        Model = s.Model,
        UnitId = s.UnitId,
        BirimKodu = s.BirimKodu,
        Miktar = s.Miktar,
        TahminiBirimFiyat = s.TahminiBirimFiyat,
        ProductUrl = s.ProductUrl,
        GorselUrl = s.GorselUrl,
        Not = s.Not,
        Aciklama = s.Aciklama,
        SatinAlmaNotu = s.SatinAlmaNotu,
        Adaylar = s.Adaylar.Select(a => new TalepAdayM
        {
            SupplierId = a.SupplierId,
            SupplierContactId = a.SupplierContactId,
            KayitliAd = a.KayitliAd,
            CompanyName = a.CompanyName,
            ContactName = a.ContactName,
            Phone = a.Phone,
            Email = a.Email,
            Note = a.Note,
            IsPreferred = a.IsPreferred,
        }).ToList(),
    };

    /// <summary>
    /// Inverse of SatirM: a null Kod or BirimKodu becomes an empty string, and each candidate
    /// supplier is copied into a new TaslakAday added to the line's Adaylar.
    /// </summary>
    private static TaslakSatir TaslakSatiri(TalepSatirM m)
    {
        var s = new TaslakSatir
        {
            ProductId = m.ProductId,
            Ad = m.Ad,
            Kod = m.Kod ?? "",
            Marka = m.Marka,
            Model = m.Model,
            UnitId = m.UnitId,
            BirimKodu = m.BirimKodu ?? "",
            Miktar = m.Miktar,
            TahminiBirimFiyat = m.TahminiBirimFiyat,
            ProductUrl = m.ProductUrl,
            GorselUrl = m.GorselUrl,
            Not = m.Not,
            Aciklama = m.Aciklama,
            SatinAlmaNotu = m.SatinAlmaNotu,
        };
        foreach (var a in m.Adaylar)
        {
            s.Adaylar.Add(new TaslakAday
            {
                SupplierId = a.SupplierId,
                SupplierContactId = a.SupplierContactId,
                KayitliAd = a.KayitliAd,
                CompanyName = a.CompanyName,
                ContactName = a.ContactName,
                Phone = a.Phone,
                Email = a.Email,
                Note = a.Note,
                IsPreferred = a.IsPreferred,
            });
        }
        return s;
    }
}
