/*
 * Edits one draft request line that arrives through Shell query parameters together with its unit
 * list, keeping a unit picker, a supplier search, the chosen supplier's contacts and a
 * free-company form tied to that line. Assigning Satir re-matches the selected unit and starts a
 * debounced history lookup, and typing in the search box starts a debounced supplier search. Each
 * async path cancels its previous run through its own CancellationTokenSource and drops late
 * results. Candidates are added, made preferred or removed directly on Satir.Adaylar, and each
 * change is followed by Satir.AdaylariBildir so bindings refresh.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.ViewModels.Talep;

/// <summary>
/// Talep satır kalemi. Satır ekranı (kodu / birim) ve tedarikçi seçim popup'ı aynı <see cref="Satir"/>
/// nesnesini düzenler; popup kapanınca QueryProperty ile satır geri döner.
/// </summary>
// Birimler önce: satır atanınca seçilen birim, listesini almış birim seçicisinde kalır.
[QueryProperty(nameof(Birimler), "Birimler")]
[QueryProperty(nameof(Satir), "Satir")]
public partial class TalepSatirViewModel : ObservableObject
{
    /// <summary>
    /// API service used for the supplier search, contact lists and history summaries.
    /// </summary>
    private readonly OperasyonApiServisi _operasyon;

    [ObservableProperty]
    private TaslakSatir _satir = null!;

    [ObservableProperty]
    private ObservableCollection<BirimOzet> _birimler = new();

    /// <summary>Birim picker'ının bağlı olduğu seçim; değişince <see cref="Satir"/> güncellenir.</summary>
    [ObservableProperty]
    private BirimOzet? _seciliBirim;

    /// <summary>
    /// True only while BirimSenkronla sets SeciliBirim, so OnSeciliBirimChanged does not write the
    /// matched unit back into Satir during matching.
    /// </summary>
    private bool _birimSenkronda;

    // --- Tedarikçi seçim popup durumu ---
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TedarikciSecili))]
    private TedarikciOzetM? _seciliTedarikci;

    [ObservableProperty]
    private IrtibatM? _seciliIrtibat;

    /// <summary>
    /// Token of the latest search; each new keystroke cancels the one stored here before replacing
    /// it.
    /// </summary>
    private CancellationTokenSource? _aramaCts;

    // --- Geçmiş satış özeti (adayların arkasındaki karar kartı — §9.5.4) ---
    [ObservableProperty]
    private bool _gecmisYukleniyor;

    [ObservableProperty]
    private TalepGecmisM? _gecmis;

    /// <summary>
    /// Token of the latest history load, used the same way as _aramaCts.
    /// </summary>
    private CancellationTokenSource? _gecmisCts;

    /// <summary>
    /// These collections raise no property change for the computed flags below, so
    /// TedarikciSonucuVar and IrtibatVar are raised by hand after each change.
    /// </summary>
    public ObservableCollection<TedarikciOzetM> TedarikciSonuclari { get; } = new();
    public ObservableCollection<IrtibatM> Irtibatlar { get; } = new();

    // --- Serbest tedarikçi sekmesi (§12.18) ---

    /// <summary>Sekme: true = Kayıtlı tedarikçi, false = Serbest firma.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SerbestSekme))]
    private bool _kayitliSekme = true;

    [ObservableProperty]
    private string _serbestFirma = "";

    [ObservableProperty]
    private string _serbestKisi = "";

    [ObservableProperty]
    private string _serbestTelefon = "";

    [ObservableProperty]
    private string _serbestEposta = "";

    [ObservableProperty]
    private string _serbestNot = "";

    public TalepSatirViewModel(OperasyonApiServisi operasyon)
    {
        _operasyon = operasyon;
    }

    partial void OnSatirChanged(TaslakSatir value)
    {
        // Units are re-matched first, then history loads in the background; the discarded task
        // handles its own exceptions.
        BirimSenkronla();
        _ = GecmisYukleAsync();
    }

    /// <summary>
    /// Re-matching on both Birimler and Satir changes makes the result the same whichever query
    /// property arrives first.
    /// </summary>
    partial void OnBirimlerChanged(ObservableCollection<BirimOzet> value) => BirimSenkronla();

    partial void OnSeciliBirimChanged(BirimOzet? value)
    {
        // Skips writes while matching, when the picker is cleared to null, and before any line has
        // been assigned.
        if (_birimSenkronda || value is null || Satir is null)
        {
            return;
        }

        Satir.UnitId = value.Id;
        Satir.BirimKodu = value.Kod;
    }

    partial void OnGecmisChanged(TalepGecmisM? value)
    {
        // The Var flags are computed from Gecmis and get no generated notification, so they are
        // all raised whenever Gecmis changes.
        OnPropertyChanged(nameof(GecmisVar));
        OnPropertyChanged(nameof(GecmisBos));
        OnPropertyChanged(nameof(SonAlisVar));
        OnPropertyChanged(nameof(FiyatGecmisiVar));
        OnPropertyChanged(nameof(AnlasmaVar));
        OnPropertyChanged(nameof(OncekiTalepVar));
    }

    /// <summary>
    /// Birim listesi ile satırda kayıtlı birimi eşler (kod veya id ile). Hem Birimler hem Satir
    /// atandığında çağrılır — QueryProperty sırasını beklemeye gerek kalmasın diye.
    /// </summary>
    private void BirimSenkronla()
    {
        if (Satir is null || Birimler is null)
        {
            return;
        }

        _birimSenkronda = true;
        // An id match wins and the unit code is only a fallback; if a line's UnitId matches
        // nothing but its BirimKodu does, that unit is selected, and if neither matches the picker
        // becomes null.
        SeciliBirim = Birimler.FirstOrDefault(b => b.Id == Satir.UnitId)
            ?? Birimler.FirstOrDefault(b => b.Kod == Satir.BirimKodu);
        // Cleared right after the assignment, so later user picks update Satir again.
        _birimSenkronda = false;
    }

    // --- Sekme & komutlar ---

    public bool SerbestSekme => !KayitliSekme;

    [RelayCommand]
    private void KayitliSec() => KayitliSekme = true;

    [RelayCommand]
    private void SerbestSec() => KayitliSekme = false;

    public bool TedarikciSonucuVar => TedarikciSonuclari.Count > 0;

    public bool TedarikciSecili => SeciliTedarikci is not null;

    public bool IrtibatVar => Irtibatlar.Count > 0;

    /// <summary>Arama kutusu — 300 ms debounce ile tedarikçi araması.</summary>
    [ObservableProperty]
    private string _tedarikciArama = "";

    partial void OnTedarikciAramaChanged(string value) => _ = TedarikciAraDebounceAsync(value);

    private async Task TedarikciAraDebounceAsync(string metin)
    {
        // Cancelling the earlier run makes its pending Delay or API call throw
        // OperationCanceledException, which is caught silently below.
        _aramaCts?.Cancel();
        var cts = _aramaCts = new CancellationTokenSource();

        try
        {
            // Keystrokes less than 300 ms apart cancel each other, so only the last text is
            // searched.
            await Task.Delay(300, cts.Token);

            // Under two non-space characters, for example "a ", the list is cleared without
            // calling the API.
            if (metin.Trim().Length < 2)
            {
                TedarikciSonuclari.Clear();
                OnPropertyChanged(nameof(TedarikciSonucuVar));
                return;
            }

            // At most 8 suppliers are requested per search.
            var s = await _operasyon.TedarikciAraAsync(metin.Trim(), 8, cts.Token);
            // A newer search started while this one was in flight, so these results are discarded
            // instead of overwriting newer ones.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            TedarikciSonuclari.Clear();
            // A failed or empty response leaves the list cleared.
            if (s.BasariliMi && s.Veri is not null)
            {
                foreach (var t in s.Veri)
                {
                    TedarikciSonuclari.Add(t);
                }
            }

            OnPropertyChanged(nameof(TedarikciSonucuVar));
        }
        catch (OperationCanceledException)
        {
            // Yeni tuşlama geldi; sessiz.
        }
        catch
        {
            // Sessiz (yetkili bekleme akışı — Kural 9).
        }
    }

    [RelayCommand]
    private async Task TedarikciSecAsync(TedarikciOzetM? t)
    {
        if (t is null)
        {
            return;
        }

        SeciliTedarikci = t;
        // Clearing the text also fires OnTedarikciAramaChanged with an empty string, whose
        // debounced run clears the results again after 300 ms.
        TedarikciArama = "";
        TedarikciSonuclari.Clear();
        OnPropertyChanged(nameof(TedarikciSonucuVar));

        // Contacts of the previous supplier are removed before fetching, so a failed call leaves
        // an empty list rather than stale entries.
        Irtibatlar.Clear();
        SeciliIrtibat = null;
        try
        {
            var s = await _operasyon.TedarikciIrtibatlarAsync(t.Id);
            if (s.BasariliMi && s.Veri is not null)
            {
                foreach (var i in s.Veri)
                {
                    Irtibatlar.Add(i);
                }
            }

            // Varsayılan: birincil irtibat; yoksa ilk.
            SeciliIrtibat = Irtibatlar.FirstOrDefault(i => i.Birincil) ?? Irtibatlar.FirstOrDefault();
        }
        catch
        {
            // İrtibat listesi yardımcı bilgi; tedarikçi yine seçili kalır.
        }

        // Raised after the try block so the flag is correct whether or not the contact call
        // succeeded.
        OnPropertyChanged(nameof(IrtibatVar));
    }

    [RelayCommand]
    private void TedarikciTemizle()
    {
        // Also used after a candidate is added, to reset the registered-supplier part of the form.
        SeciliTedarikci = null;
        Irtibatlar.Clear();
        SeciliIrtibat = null;
        OnPropertyChanged(nameof(IrtibatVar));
    }

    /// <summary>Seçili kayıtlı tedarikçiyi ya da serbest firma alanlarını aday olarak satıra ekler.</summary>
    [RelayCommand]
    private async Task AdayEkleAsync()
    {
        if (Satir is null)
        {
            return;
        }

        TaslakAday aday;
        // The active tab decides whether the candidate comes from the registered supplier or from
        // the free-company fields.
        if (KayitliSekme)
        {
            if (SeciliTedarikci is null)
            {
                await ToastHelper.Bilgi("Kayıtlı tedarikçi seçin ya da serbest firma sekmesine geçin.");
                return;
            }
            // Contact fields stay null when no contact is selected.
            aday = new TaslakAday
            {
                SupplierId = SeciliTedarikci.Id,
                KayitliAd = SeciliTedarikci.Ad,
                SupplierContactId = SeciliIrtibat?.Id,
                ContactName = SeciliIrtibat?.Ad,
                Phone = SeciliIrtibat?.Telefon,
                Email = SeciliIrtibat?.Eposta,
            };
        }
        else
        {
            // The company name is trimmed, so a whitespace-only name counts as empty.
            var firma = SerbestFirma.Trim();
            if (firma.Length == 0)
            {
                await ToastHelper.Bilgi("Adayda kayıtlı tedarikçi seçin ya da firma adı yazın.");
                return;
            }
            aday = new TaslakAday
            {
                SupplierId = null,
                CompanyName = firma,
                ContactName = Bosalt(SerbestKisi),
                Phone = Bosalt(SerbestTelefon),
                Email = Bosalt(SerbestEposta),
                Note = Bosalt(SerbestNot),
            };
        }

        // İlk eklenen aday varsayılan tercih olur.
        aday.IsPreferred = !Satir.Adaylar.Any(a => a.IsPreferred);
        // A candidate is made preferred only when none is preferred yet: the first candidate on an
        // empty line gets the star and later ones do not.
        Satir.Adaylar.Add(aday);
        Satir.AdaylariBildir();

        // Formu temizle
        TedarikciTemizle();
        // The chained assignment clears every free-company field, but the selected tab stays as it
        // was.
        SerbestFirma = SerbestKisi = SerbestTelefon = SerbestEposta = SerbestNot = "";

        await ToastHelper.Bilgi($"Aday eklendi: {aday.DisplayCompany}" + (aday.IsPreferred ? " ★" : ""));
    }

    [RelayCommand]
    private void TercihYap(TaslakAday? aday)
    {
        if (aday is null || Satir is null)
        {
            return;
        }

        foreach (var a in Satir.Adaylar)
        {
            // Comparison is by reference, so exactly the passed instance is preferred and every
            // other candidate is unset.
            a.IsPreferred = ReferenceEquals(a, aday);
        }

        Satir.AdaylariBildir();
    }

    [RelayCommand]
    private void AdaySil(TaslakAday? aday)
    {
        if (aday is null || Satir is null)
        {
            return;
        }

        Satir.Adaylar.Remove(aday);
        // Raised so bindings that read Satir.Adaylar refresh after the removal.
        Satir.AdaylariBildir();
    }

    /// <summary>Geçmiş kartı (§6.7.4/§9.5.4): satır atanınca geçmiş özeti yüklenir.
    /// Ürün eşleştiyse ürünle, değilse serbest adla sorgulanır.</summary>
    public async Task GecmisYukleAsync()
    {
        // The previous load is cancelled and the card is cleared at once, before the 300 ms wait.
        _gecmisCts?.Cancel();
        var cts = _gecmisCts = new CancellationTokenSource();
        Gecmis = null;

        if (Satir is null)
        {
            return;
        }

        try
        {
            // Çok hızlı ardışık değişimlerde gereksiz istek atmasın.
            await Task.Delay(300, cts.Token);

            GecmisYukleniyor = true;
            // A matched product is queried by its id; otherwise the line's free-text name is sent
            // instead.
            var s = Satir.ProductId is { } pid
                ? await _operasyon.TalepGecmisAsync(pid, null, cts.Token)
                : await _operasyon.TalepGecmisAsync(null, Satir.Ad, cts.Token);

            // A newer load started during the request, so this response is dropped.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            // On failure Gecmis stays null, so both GecmisVar and GecmisBos are false.
            if (s.BasariliMi)
            {
                Gecmis = s.Veri;
            }
        }
        catch (OperationCanceledException)
        {
            // Yeni değişim geldi; sessiz.
        }
        catch
        {
            // Sessiz (Kural 9): geçmiş yüklenemezse kart "geçmiş yok" gibi kalır.
        }
        finally
        {
            // Runs on every exit, including cancellation and errors.
            GecmisYukleniyor = false;
        }
    }

    /// <summary>Geçmiş özeti yüklendi ve satış geçmişi var.</summary>
    public bool GecmisVar => Gecmis?.VarMi ?? false;
    /// <summary>İstek gitti ama geçmiş yok — "Bu ürünü daha önce satmadık" notu.</summary>
    public bool GecmisBos => Gecmis is { VarMi: false };

    /// <summary>
    /// With Gecmis null, each comparison below is false, because a lifted null compared with 0
    /// gives false.
    /// </summary>
    public bool SonAlisVar => Gecmis?.SonAlis is not null;
    public bool FiyatGecmisiVar => Gecmis?.FiyatGecmisi.Count > 0;
    public bool AnlasmaVar => Gecmis?.Anlasmalar.Count > 0;
    public bool OncekiTalepVar => Gecmis?.OncekiTalepler.Count > 0;

    /// <summary>
    /// Whitespace-only input becomes null and anything else is trimmed, so "  x " gives "x".
    /// </summary>
    private static string? Bosalt(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
