/*
 * Builds the request detail screen in code as a four-row grid: a header with number, status and
 * priority, an error bar, a scrolling body with rejection, info, line and offer sections, and a
 * submit button. Every binding resolves against the view model the constructor assigns. Resources
 * come through Kaynak, and the line template depends on the converter registered during
 * construction.
 */
using CommunityToolkit.Maui.Converters;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepDetayPage : ContentPage
{
    public TalepDetayPage(TalepDetayViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void InitializeComponent()
    {
        Title = "Talep Detayı";
        this.SetAppTheme(VisualElement.BackgroundColorProperty, Kaynak("PageBg"), Kaynak("PageBgDark"));

        var isNotNullConverter = new IsNotNullConverter();
        Resources.Add("IsNotNullConverter", isNotNullConverter);

        var kok = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Başlık şeridi
        var baslik = new Border
        {
            Padding = new Thickness(12, 10),
            Stroke = Brush.Transparent,
            StrokeThickness = 0
        };
        baslik.SetValue(VisualElement.BackgroundColorProperty, Kaynak("Primary"));
        Grid.SetRow(baslik, 0);

        var baslikIcerik = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var baslikYazilari = new VerticalStackLayout { Spacing = 0 };

        var talepNo = new Label
        {
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold
        };
        talepNo.SetBinding(Label.TextProperty, new Binding("Talep.TalepNo", stringFormat: "TALEP {0}"));
        talepNo.SetValue(Label.FontSizeProperty, Kaynak("FontEmphasis"));
        baslikYazilari.Children.Add(talepNo);

        var durumOncelik = new Label
        {
            TextColor = Color.FromArgb("#FFE0E0")
        };
        durumOncelik.SetValue(Label.FontSizeProperty, Kaynak("FontMicro"));
        durumOncelik.SetBinding(Label.TextProperty, new MultiBinding
        {
            StringFormat = "{0} · {1} öncelik",
            Bindings =
            {
                new Binding("Talep.DurumMetni"),
                new Binding("Talep.OncelikMetni")
            }
        });
        baslikYazilari.Children.Add(durumOncelik);
        baslikIcerik.Children.Add(baslikYazilari);

        var yukleniyor = new ActivityIndicator
        {
            Color = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(yukleniyor, 1);
        yukleniyor.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Yukleniyor"));
        yukleniyor.SetBinding(VisualElement.IsVisibleProperty, new Binding("Yukleniyor"));
        baslikIcerik.Children.Add(yukleniyor);

        baslik.Content = baslikIcerik;
        kok.Children.Add(baslik);

        // Durum mesajı
        var durumKutusu = new Border
        {
            Padding = new Thickness(12, 8),
            Stroke = Brush.Transparent,
            StrokeThickness = 0
        };
        Grid.SetRow(durumKutusu, 1);
        durumKutusu.SetValue(VisualElement.BackgroundColorProperty, Kaynak("Error"));
        durumKutusu.SetBinding(VisualElement.IsVisibleProperty, new Binding("DurumVar"));

        var durumMesaji = new Label
        {
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.WordWrap
        };
        durumMesaji.SetBinding(Label.TextProperty, new Binding("DurumMesaji"));
        durumMesaji.SetValue(Label.FontSizeProperty, Kaynak("FontSmall"));
        durumKutusu.Content = durumMesaji;
        kok.Children.Add(durumKutusu);

        // İçerik
        var kaydirma = new ScrollView
        {
            Padding = new Thickness(12, 10)
        };
        Grid.SetRow(kaydirma, 2);

        var icerik = new VerticalStackLayout { Spacing = 10 };

        var redKarti = new Border
        {
            StyleClass = new List<string> { "Card" },
            Padding = new Thickness(12, 10)
        };
        redKarti.SetValue(VisualElement.BackgroundColorProperty, Kaynak("Error"));
        redKarti.SetBinding(VisualElement.IsVisibleProperty, new Binding("RedVar"));

        var redNedeni = new Label
        {
            TextColor = Colors.White,
            LineBreakMode = LineBreakMode.WordWrap
        };
        redNedeni.SetBinding(Label.TextProperty, new Binding("Talep.RedNedeni", stringFormat: "RED GEREKÇESİ: {0}"));
        redNedeni.SetValue(Label.FontSizeProperty, Kaynak("FontSmall"));
        redKarti.Content = redNedeni;
        icerik.Children.Add(redKarti);

        var bilgiKarti = new Border
        {
            StyleClass = new List<string> { "Card" },
            Padding = new Thickness(12, 10)
        };

        var bilgiler = new VerticalStackLayout { Spacing = 4 };

        var talepTarihi = new Label
        {
            StyleClass = new List<string> { "MetaLabel" }
        };
        talepTarihi.SetBinding(Label.TextProperty, new Binding("Talep.Tarih", stringFormat: "Talep tarihi: {0:dd.MM.yyyy}"));
        bilgiler.Children.Add(talepTarihi);

        var gerekenTarih = new Label
        {
            StyleClass = new List<string> { "MetaLabel" }
        };
        gerekenTarih.SetBinding(Label.TextProperty, new Binding("Talep.GerekenTarih", stringFormat: "Gereken tarih: {0:dd.MM.yyyy}"));
        bilgiler.Children.Add(gerekenTarih);

        var amac = new Label
        {
            StyleClass = new List<string> { "MetaLabel" },
            LineBreakMode = LineBreakMode.WordWrap
        };
        amac.SetBinding(Label.TextProperty, new Binding("Talep.Amac", stringFormat: "Amaç: {0}"));
        amac.SetBinding(VisualElement.IsVisibleProperty, new Binding("Talep.Amac", converter: isNotNullConverter));
        bilgiler.Children.Add(amac);

        var tahminiToplam = new Label
        {
            FontAttributes = FontAttributes.Bold
        };
        tahminiToplam.SetBinding(Label.TextProperty, new Binding("Talep.TahminiToplam", stringFormat: "Tahmini toplam: ~{0:N2} ₺"));
        tahminiToplam.SetValue(Label.FontSizeProperty, Kaynak("FontSmall"));
        tahminiToplam.SetAppTheme(Label.TextColorProperty, Kaynak("TextPrimary"), Kaynak("TextPrimaryDark"));
        bilgiler.Children.Add(tahminiToplam);

        bilgiKarti.Content = bilgiler;
        icerik.Children.Add(bilgiKarti);

        var satirlarBasligi = new Label
        {
            Text = "SATIRLAR",
            StyleClass = new List<string> { "SectionHeader" }
        };
        icerik.Children.Add(satirlarBasligi);

        var satirlar = new VerticalStackLayout { Spacing = 8 };
        satirlar.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Satirlar"));
        BindableLayout.SetItemTemplate(satirlar, new DataTemplate(SatirSablonuOlustur));
        icerik.Children.Add(satirlar);

        var tekliflerBasligi = new Label
        {
            Text = "GELEN TEKLİFLER",
            StyleClass = new List<string> { "SectionHeader" }
        };
        tekliflerBasligi.SetBinding(VisualElement.IsVisibleProperty, new Binding("TekliflerVar"));
        icerik.Children.Add(tekliflerBasligi);

        var teklifler = new VerticalStackLayout { Spacing = 8 };
        teklifler.SetBinding(VisualElement.IsVisibleProperty, new Binding("TekliflerVar"));
        teklifler.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Teklifler"));
        BindableLayout.SetItemTemplate(teklifler, new DataTemplate(TeklifSablonuOlustur));
        icerik.Children.Add(teklifler);

        kaydirma.Content = icerik;
        kok.Children.Add(kaydirma);

        // Onaya gönder
        var gonder = new Button
        {
            Text = "ONAYA GÖNDER",
            StyleClass = new List<string> { "BigPrimary" },
            Margin = new Thickness(12, 8, 12, 12),
            MinimumHeightRequest = 52
        };
        Grid.SetRow(gonder, 3);
        gonder.SetBinding(VisualElement.IsVisibleProperty, new Binding("GonderilebilirMi"));
        gonder.SetBinding(Button.CommandProperty, new Binding("GonderCommand"));
        kok.Children.Add(gonder);

        Content = kok;
    }

    /// <summary>
    /// Checks the page's own resources first, then the application's, and throws
    /// KeyNotFoundException if neither has the key. Because it runs while the page is being built,
    /// a missing key such as "PageBg" fails the constructor.
    /// </summary>
    private object Kaynak(string anahtar)
    {
        if (Resources.TryGetValue(anahtar, out var deger))
            return deger;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(anahtar, out deger))
            return deger;
        throw new KeyNotFoundException($"StaticResource not found for key {anahtar}");
    }

    // Talep satırı kartı: ad, miktar/birim, tahmini birim fiyat.
    private object SatirSablonuOlustur()
    {
        var kart = new Border
        {
            StyleClass = new List<string> { "Card" },
            Padding = new Thickness(12, 10)
        };
        var yigin = new VerticalStackLayout { Spacing = 2 };

        var ad = new Label
        {
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2
        };
        ad.SetBinding(Label.TextProperty, new Binding(nameof(TalepSatirM.Ad)));
        ad.SetValue(Label.FontSizeProperty, Kaynak("FontSmall"));
        ad.SetAppTheme(Label.TextColorProperty, Kaynak("TextPrimary"), Kaynak("TextPrimaryDark"));
        yigin.Children.Add(ad);

        var miktar = new Label { StyleClass = new List<string> { "MetaLabel" } };
        miktar.SetBinding(Label.TextProperty, new MultiBinding
        {
            StringFormat = "{0:0.##} {1}",
            Bindings =
            {
                new Binding(nameof(TalepSatirM.Miktar)),
                new Binding(nameof(TalepSatirM.BirimKodu))
            }
        });
        yigin.Children.Add(miktar);

        var fiyat = new Label { StyleClass = new List<string> { "MetaLabel" } };
        fiyat.SetBinding(Label.TextProperty, new Binding(nameof(TalepSatirM.TahminiBirimFiyat), stringFormat: "~{0:N2} ₺/birim"));
        // Reuses the converter that InitializeComponent added to the page resources, so it is
        // found locally. The price label stays hidden while TahminiBirimFiyat is null.
        fiyat.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TalepSatirM.TahminiBirimFiyat), converter: (IValueConverter)Kaynak("IsNotNullConverter")));
        fiyat.SetValue(Label.FontSizeProperty, Kaynak("FontMicro"));
        yigin.Children.Add(fiyat);

        kart.Content = yigin;
        return kart;
    }

    /// <summary>
    /// Each offer item is built by loading a new TeklifSablonu.
    /// </summary>
    private object TeklifSablonuOlustur() => new TeklifSablonu().LoadDataTemplate();
}
