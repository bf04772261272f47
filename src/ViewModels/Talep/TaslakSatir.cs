using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRIVIA.Mobile.ViewModels.Talep;

// Talep taslağındaki tek bir ürün satırı.
public partial class TaslakSatir : ObservableObject
{
    public TaslakSatir()
    {
        // Koleksiyon üyeliği değişince (aday eklenip silinince) AltMetin yenilenir.
        Adaylar.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AltMetin));
    }

    // Alt öğenin içindeki bir şey değiştiğinde UI'ı elle uyarmak için.
    public void AdaylariBildir() => OnPropertyChanged(nameof(AltMetin));

    // ERP listesinden seçilmişse dolu.
    public int? ProductId { get; set; }

    // Bir ürün kaydına bağlı olmayan satırlar için true olur.
    public bool Serbest => ProductId == null;

    /// <summary>
    /// Fields that are not part of AltMetin raise only their own change. Add
    /// NotifyPropertyChangedFor if one joins the summary.
    /// </summary>
    [ObservableProperty]
    private string _ad = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AltMetin))]
    private string _kod = "";

    [ObservableProperty]
    private string? _marka;

    [ObservableProperty]
    private string? _model;

    [ObservableProperty]
    private int _unitId;

    [ObservableProperty]
    private decimal _miktar = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AltMetin))]
    private string _birimKodu = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AltMetin))]
    private decimal? _tahminiBirimFiyat;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AltMetin))]
    private string? _productUrl;

    [ObservableProperty]
    private string? _gorselUrl;

    [ObservableProperty]
    private string? _not;

    [ObservableProperty]
    private string? _aciklama;

    [ObservableProperty]
    private string? _satinAlmaNotu;

    public ObservableCollection<TaslakAday> Adaylar { get; } = [];

    // Kod, birim, tahmini fiyat, bağlantı ve aday özetinden oluşan alt yazı.
    public string AltMetin
    {
        get
        {
            var parcalar = new List<string>();
            if (!string.IsNullOrEmpty(Kod)) parcalar.Add(Kod);
            if (!string.IsNullOrEmpty(BirimKodu)) parcalar.Add(BirimKodu);
            // Null, zero and negative estimates are left out. The price uses the current culture's
            // two-decimal number format.
            if (TahminiBirimFiyat is > 0) parcalar.Add($"~{TahminiBirimFiyat:N2} ₺");
            if (!string.IsNullOrEmpty(ProductUrl)) parcalar.Add("🔗");
            if (Adaylar.Count > 0)
            {
                // Only the first preferred candidate is shown, and the count covers all the
                // others. Three candidates with one preferred give "★ Name +2"; with none
                // preferred they give "3 aday".
                var adayOzeti = Adaylar.FirstOrDefault(a => a.IsPreferred) is { } tercih
                    ? $"★ {tercih.DisplayCompany}" + (Adaylar.Count > 1 ? $" +{Adaylar.Count - 1}" : "")
                    : $"{Adaylar.Count} aday";
                parcalar.Add(adayOzeti);
            }
            // With no parts the summary is an empty string.
            return string.Join(" · ", parcalar);
        }
    }
}
