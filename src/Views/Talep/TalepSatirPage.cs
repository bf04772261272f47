/*
 * Builds the screen for editing one request line (Satir) entirely in code, with the view model
 * passed to the constructor as the binding source. Quantity and unit are bound two-way. The
 * supplier area has two sections, and the KayitliSekme and SerbestSekme flags decide which one is
 * visible. A search list fills the registered section. The candidate list (Adaylar) and the
 * history lists show items whose buttons reach back to the view model's commands. "Tamam" only
 * navigates back with Shell "..", so anything the page changed must already be in the view model
 * through the bindings.
 */
using System.ComponentModel;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepSatirPage : ContentPage
{
    public TalepSatirPage(TalepSatirViewModel vm)
    {
        InitializeComponent();
        // Every binding built in InitializeComponent resolves against this view model. The
        // exception is the content of item templates, whose BindingContext is the list item.
        BindingContext = vm;
    }

    /// <summary>
    /// Inside a BindableLayout template the context is the item, so a plain command path would be
    /// looked up on the item. This binding walks up the visual tree to the first ancestor whose
    /// BindingContext is a TalepSatirViewModel. Paired with CommandParameter ".", the page's
    /// command receives the tapped item itself.
    /// </summary>
    private static Binding VmBaglantisi(string yol) =>
        new(yol, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TalepSatirViewModel)));

    /// <summary>
    /// Called from the constructor before BindingContext is set. The bindings are only declared
    /// here and pick up their values once the context arrives.
    /// </summary>
    private void InitializeComponent()
    {
        this.SetBinding(TitleProperty, "Satir.Ad");

        var ad = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
        ad.SetBinding(Label.TextProperty, "Satir.Ad");

        var altMetin = new Label();
        altMetin.SetBinding(Label.TextProperty, "Satir.AltMetin");

        var miktar = new Entry { Placeholder = "Miktar", Keyboard = Keyboard.Numeric };
        // Miktar telefonun kültürüyle gösterilir ve okunur (12,5).
        miktar.SetBinding(Entry.TextProperty, "Satir.Miktar", BindingMode.TwoWay, stringFormat: "{0}");

        var birim = new Picker
        {
            Title = "Birim",
            ItemDisplayBinding = new Binding(nameof(BirimOzet.Gosterim))
        };
        birim.SetBinding(Picker.ItemsSourceProperty, nameof(TalepSatirViewModel.Birimler));
        birim.SetBinding(Picker.SelectedItemProperty, nameof(TalepSatirViewModel.SeciliBirim), BindingMode.TwoWay);

        var kayitliSekme = new Button { Text = "Kayıtlı tedarikçi" };
        kayitliSekme.SetBinding(Button.CommandProperty, nameof(TalepSatirViewModel.KayitliSecCommand));

        var serbestSekme = new Button { Text = "Serbest firma" };
        serbestSekme.SetBinding(Button.CommandProperty, nameof(TalepSatirViewModel.SerbestSecCommand));

        var arama = new SearchBar { Placeholder = "Tedarikçi ara" };
        arama.SetBinding(SearchBar.TextProperty, nameof(TalepSatirViewModel.TedarikciArama), BindingMode.TwoWay);

        var sonuclar = new VerticalStackLayout();
        sonuclar.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.TedarikciSonucuVar));
        sonuclar.SetBinding(BindableLayout.ItemsSourceProperty, nameof(TalepSatirViewModel.TedarikciSonuclari));
        BindableLayout.SetItemTemplate(sonuclar, new DataTemplate(() =>
        {
            var sec = new Button();
            sec.SetBinding(Button.TextProperty, nameof(TedarikciOzetM.Ad));
            sec.SetBinding(Button.CommandProperty, VmBaglantisi(nameof(TalepSatirViewModel.TedarikciSecCommand)));
            sec.SetBinding(Button.CommandParameterProperty, ".");
            return sec;
        }));

        var seciliTedarikci = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        seciliTedarikci.SetBinding(Label.TextProperty, "SeciliTedarikci.Ad");

        var tedarikciTemizle = new Button { Text = "Değiştir" };
        tedarikciTemizle.SetBinding(Button.CommandProperty, nameof(TalepSatirViewModel.TedarikciTemizleCommand));

        var secili = new HorizontalStackLayout { Spacing = 8, Children = { seciliTedarikci, tedarikciTemizle } };
        secili.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.TedarikciSecili));

        var kayitliBolum = new VerticalStackLayout { arama, sonuclar, secili };
        kayitliBolum.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.KayitliSekme));

        var adaylar = new VerticalStackLayout { Spacing = 6 };
        adaylar.SetBinding(BindableLayout.ItemsSourceProperty, "Satir.Adaylar");
        BindableLayout.SetItemTemplate(adaylar, new DataTemplate(() =>
        {
            var firma = new Label { FontAttributes = FontAttributes.Bold };
            firma.SetBinding(Label.TextProperty, nameof(TaslakAday.DisplayCompany));
            var tercihli = new Label { Text = "★", TextColor = Color.FromArgb("#E6A817") };
            tercihli.SetBinding(VisualElement.IsVisibleProperty, nameof(TaslakAday.IsPreferred));
            var bilgi = new Label { FontSize = 12 };
            bilgi.SetBinding(Label.TextProperty, nameof(TaslakAday.AltBilgi));
            var tercih = new Button { Text = "Tercih" };
            tercih.SetBinding(Button.CommandProperty, VmBaglantisi(nameof(TalepSatirViewModel.TercihYapCommand)));
            tercih.SetBinding(Button.CommandParameterProperty, ".");
            var sil = new Button { Text = "Sil" };
            sil.SetBinding(Button.CommandProperty, VmBaglantisi(nameof(TalepSatirViewModel.AdaySilCommand)));
            sil.SetBinding(Button.CommandParameterProperty, ".");
            return new VerticalStackLayout
            {
                new HorizontalStackLayout { Spacing = 6, Children = { tercihli, firma } },
                bilgi,
                new HorizontalStackLayout { Spacing = 8, Children = { tercih, sil } }
            };
        }));

        var tamam = new Button { Text = "Tamam" };
        tamam.Clicked += async (_, _) => await Shell.Current.GoToAsync("..");

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 16,
                Spacing = 10,
                Children =
                {
                    ad,
                    altMetin,
                    miktar,
                    birim,
                    new HorizontalStackLayout { Spacing = 8, Children = { kayitliSekme, serbestSekme } },
                    kayitliBolum,
                    IrtibatVeGecmisBolumu(),
                    new Label { Text = "Aday tedarikçiler", FontAttributes = FontAttributes.Bold },
                    adaylar,
                    tamam
                }
            }
        };
    }

    /// <summary>
    /// Builds the block that the main layout places between the registered-supplier section and the
    /// candidate header: the contact picker, the free-form supplier fields, the add button and the
    /// history area.
    /// </summary>
    private View IrtibatVeGecmisBolumu()
    {
        var irtibatSecici = new Picker
        {
            Title = "İrtibat",
            ItemDisplayBinding = new Binding(nameof(IrtibatM.Ad))
        };
        irtibatSecici.SetBinding(Picker.ItemsSourceProperty, nameof(TalepSatirViewModel.Irtibatlar));
        irtibatSecici.SetBinding(Picker.SelectedItemProperty, nameof(TalepSatirViewModel.SeciliIrtibat), BindingMode.TwoWay);

        var serbestFirma = new Entry { Placeholder = "Firma adı" };
        serbestFirma.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestFirma), BindingMode.TwoWay);

        var serbestKisi = new Entry { Placeholder = "Yetkili kişi" };
        serbestKisi.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestKisi), BindingMode.TwoWay);

        var serbestTelefon = new Entry { Placeholder = "Telefon" };
        serbestTelefon.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestTelefon), BindingMode.TwoWay);

        var serbestEposta = new Entry { Placeholder = "E-posta" };
        serbestEposta.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestEposta), BindingMode.TwoWay);

        var serbestNot = new Editor { Placeholder = "Not" };
        serbestNot.SetBinding(Editor.TextProperty, nameof(TalepSatirViewModel.SerbestNot), BindingMode.TwoWay);

        var serbestBolum = new VerticalStackLayout
        {
            serbestFirma,
            serbestKisi,
            serbestTelefon,
            serbestEposta,
            serbestNot
        };
        // Hiding this section does not clear it. The entries stay bound two-way, so text typed
        // earlier remains in the view model while the registered section is shown.
        serbestBolum.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.SerbestSekme));

        var adayEkle = new Button { Text = "Aday Ekle" };
        // No CommandParameter is bound, so AdayEkleCommand receives null.
        adayEkle.SetBinding(Button.CommandProperty, nameof(TalepSatirViewModel.AdayEkleCommand));

        var gecmisYukleniyor = new ActivityIndicator();
        gecmisYukleniyor.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TalepSatirViewModel.GecmisYukleniyor));
        // The same flag drives IsVisible as well as IsRunning, so the idle indicator takes no
        // space in the layout.
        gecmisYukleniyor.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.GecmisYukleniyor));

        var gecmisBos = new Label { Text = "Bu ürünü daha önce satmadık." };
        // GecmisBos and GecmisVar are separate flags, so the view model alone keeps the empty
        // message and the history block from appearing together.
        gecmisBos.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.GecmisBos));

        var sonAlisTarih = new Label();
        // These three labels show the raw values with no StringFormat, unlike the list rows below.
        // If Gecmis or SonAlis is null, the path resolves to nothing and the label stays empty.
        sonAlisTarih.SetBinding(Label.TextProperty, "Gecmis.SonAlis.Tarih");

        var sonAlisEtiket = new Label();
        sonAlisEtiket.SetBinding(Label.TextProperty, "Gecmis.SonAlis.Etiket");

        var sonAlisBirimFiyat = new Label();
        sonAlisBirimFiyat.SetBinding(Label.TextProperty, "Gecmis.SonAlis.BirimFiyat");

        var sonAlis = new VerticalStackLayout
        {
            sonAlisTarih,
            sonAlisEtiket,
            sonAlisBirimFiyat
        };
        sonAlis.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.SonAlisVar));

        // Geçmiş listelerinin satırı: tarih · etiket · birim fiyat.
        var gecmisSatiri = new DataTemplate(() =>
        {
            var satir = new Label { FontSize = 12 };
            // Tarih is formatted as day.month.year. BirimFiyat takes N2, two decimals with group
            // separators, so 1234.5 becomes 1,234.50 under comma grouping. The row ends in " ₺".
            satir.SetBinding(Label.TextProperty, new MultiBinding
            {
                StringFormat = "{0:dd.MM.yyyy} · {1} · {2:N2} ₺",
                Bindings =
                {
                    new Binding(nameof(TalepGecmisSatiriM.Tarih)),
                    new Binding(nameof(TalepGecmisSatiriM.Etiket)),
                    new Binding(nameof(TalepGecmisSatiriM.BirimFiyat))
                }
            });
            return satir;
        });

        var fiyatGecmisi = new VerticalStackLayout();
        fiyatGecmisi.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.FiyatGecmisiVar));
        fiyatGecmisi.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.FiyatGecmisi");
        // Sharing one DataTemplate across the three lists is fine, because the factory builds a
        // fresh Label for every item.
        BindableLayout.SetItemTemplate(fiyatGecmisi, gecmisSatiri);

        var anlasmalar = new VerticalStackLayout();
        anlasmalar.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.AnlasmaVar));
        anlasmalar.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.Anlasmalar");
        BindableLayout.SetItemTemplate(anlasmalar, gecmisSatiri);

        var oncekiTalepler = new VerticalStackLayout();
        oncekiTalepler.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.OncekiTalepVar));
        oncekiTalepler.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.OncekiTalepler");
        BindableLayout.SetItemTemplate(oncekiTalepler, gecmisSatiri);

        var gecmis = new VerticalStackLayout
        {
            sonAlis,
            fiyatGecmisi,
            anlasmalar,
            oncekiTalepler
        };
        // This flag gates all four subsections together; each subsection is also hidden by its own
        // flag.
        gecmis.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.GecmisVar));

        return new VerticalStackLayout
        {
            irtibatSecici,
            serbestBolum,
            adayEkle,
            gecmisYukleniyor,
            gecmisBos,
            gecmis
        };
    }
}
