using CommunityToolkit.Maui.Converters;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepOlusturPage : ContentPage
{
    public TalepOlusturPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        var tersMantik = new InvertedBoolConverter();

        this.SetBinding(TitleProperty, nameof(TalepOlusturViewModel.BaslikMetni));

        var yukleniyor = new ActivityIndicator();
        yukleniyor.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TalepOlusturViewModel.Mesgul));
        yukleniyor.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepOlusturViewModel.Mesgul));

        var durumKutusu = new Border
        {
            Padding = 10,
            BackgroundColor = Colors.Honeydew,
            Stroke = new SolidColorBrush(Colors.SeaGreen)
        };
        durumKutusu.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepOlusturViewModel.DurumVar));
        durumKutusu.Triggers.Add(new DataTrigger(typeof(Border))
        {
            Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
            Value = true,
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.MistyRose }
            }
        });
        durumKutusu.Triggers.Add(new DataTrigger(typeof(Border))
        {
            Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
            Value = true,
            Setters =
            {
                new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Colors.IndianRed) }
            }
        });

        var durumEtiketi = new Label { TextColor = Colors.DarkGreen };
        durumEtiketi.SetBinding(Label.TextProperty, nameof(TalepOlusturViewModel.DurumMesaji));
        durumEtiketi.Triggers.Add(new DataTrigger(typeof(Label))
        {
            Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
            Value = true,
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Colors.DarkRed }
            }
        });
        durumKutusu.Content = durumEtiketi;

        var aramaCubugu = new SearchBar { Placeholder = "Barkod veya ürün adı" };
        aramaCubugu.SetBinding(SearchBar.TextProperty, nameof(TalepOlusturViewModel.AramaMetni));

        var aramaSonuclari = new CollectionView();
        aramaSonuclari.SetBinding(ItemsView.ItemsSourceProperty, nameof(TalepOlusturViewModel.AramaSonuclari));
        aramaSonuclari.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepOlusturViewModel.AramaSonucuVar));

        var serbestAd = new Entry { Placeholder = "Ürün adı" };
        serbestAd.SetBinding(Entry.TextProperty, nameof(TalepOlusturViewModel.SerbestAd));

        var serbestBirim = new Picker
        {
            Title = "Birim",
            ItemDisplayBinding = new Binding(nameof(BirimOzet.Gosterim))
        };
        serbestBirim.SetBinding(Picker.ItemsSourceProperty, nameof(TalepOlusturViewModel.Birimler));
        serbestBirim.SetBinding(Picker.SelectedItemProperty, nameof(TalepOlusturViewModel.SerbestBirim));

        var serbestEkle = new Button { Text = "Ekle" };
        serbestEkle.SetBinding(Button.CommandProperty, nameof(TalepOlusturViewModel.SerbestEkleCommand));

        var linktenEkle = new Button { Text = "Linkten Ekle" };
        linktenEkle.SetBinding(Button.CommandProperty, nameof(TalepOlusturViewModel.LinktenEkleCommand));

        var satirYok = new Label { Text = "Henüz satır eklenmedi." };
        satirYok.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepOlusturViewModel.SatirYok));

        var satirlar = new CollectionView();
        satirlar.SetBinding(ItemsView.ItemsSourceProperty, nameof(TalepOlusturViewModel.Satirlar));

        var oncelik = new Picker { Title = "Öncelik" };
        oncelik.SetBinding(Picker.ItemsSourceProperty, nameof(TalepOlusturViewModel.OncelikSecenekleri));
        oncelik.SetBinding(Picker.SelectedIndexProperty, nameof(TalepOlusturViewModel.OncelikIndex));

        var gerekenTarih = new DatePicker();
        gerekenTarih.SetBinding(DatePicker.DateProperty, nameof(TalepOlusturViewModel.GerekenTarih));

        var amac = new Editor { Placeholder = "Amaç", AutoSize = EditorAutoSizeOption.TextChanges };
        amac.SetBinding(Editor.TextProperty, nameof(TalepOlusturViewModel.Amac));

        var kaydet = new Button { Text = "Kaydet" };
        kaydet.SetBinding(Button.CommandProperty, nameof(TalepOlusturViewModel.KaydetCommand));
        kaydet.SetBinding(VisualElement.IsEnabledProperty, nameof(TalepOlusturViewModel.Mesgul), converter: tersMantik);

        var kaydetVeGonder = new Button { Text = "Kaydet ve Gönder" };
        kaydetVeGonder.SetBinding(Button.CommandProperty, nameof(TalepOlusturViewModel.KaydetVeGonderCommand));
        kaydetVeGonder.SetBinding(VisualElement.IsEnabledProperty, nameof(TalepOlusturViewModel.Mesgul), converter: tersMantik);

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 16,
                Spacing = 12,
                Children =
                {
                    yukleniyor,
                    durumKutusu,
                    aramaCubugu,
                    aramaSonuclari,
                    serbestAd,
                    serbestBirim,
                    serbestEkle,
                    linktenEkle,
                    satirYok,
                    satirlar,
                    oncelik,
                    gerekenTarih,
                    amac,
                    kaydet,
                    kaydetVeGonder
                }
            }
        };
    }
}
