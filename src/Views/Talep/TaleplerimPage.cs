/*
 * Shows the user's requests in a pull-to-refresh CollectionView and reloads through YukleCommand
 * each time the page appears. Card taps and the Düzenle and Sil buttons, which only TaslakMi rows
 * show, reach the view model through ancestor bindings with the row as parameter.
 */
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

/// <summary>Taleplerim: liste (çekince yenilenir), detay, taslağı düzenle / sil.</summary>
public partial class TaleplerimPage : ContentPage
{
    private readonly TaleplerimViewModel _vm;

    public TaleplerimPage(TaleplerimViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.YukleCommand.ExecuteAsync(null);
    }

    private static Binding VmBaglantisi(string yol) =>
        new(yol, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TaleplerimViewModel)));

    private void InitializeComponent()
    {
        Title = "Taleplerim";

        var baslik = new Label { Text = "Taleplerim", FontSize = 20, FontAttributes = FontAttributes.Bold, Padding = 12 };

        var durum = new Label { Margin = new Thickness(12, 0), TextColor = Colors.DarkRed };
        durum.SetBinding(Label.TextProperty, nameof(TaleplerimViewModel.DurumMesaji));
        durum.SetBinding(VisualElement.IsVisibleProperty, nameof(TaleplerimViewModel.DurumVar));

        var bos = new Label { Text = "Henüz talebiniz yok.", Margin = new Thickness(12, 0) };
        bos.SetBinding(VisualElement.IsVisibleProperty, nameof(TaleplerimViewModel.ListeBos));

        var liste = new CollectionView();
        liste.SetBinding(ItemsView.ItemsSourceProperty, nameof(TaleplerimViewModel.Talepler));
        liste.ItemTemplate = new DataTemplate(() =>
        {
            var no = new Label { FontAttributes = FontAttributes.Bold };
            no.SetBinding(Label.TextProperty, nameof(TalepSatiri.TalepNo));

            var durumMetni = new Label { FontSize = 12, TextColor = Colors.White };
            durumMetni.SetBinding(Label.TextProperty, nameof(TalepSatiri.DurumMetni));
            var rozet = new Border { Padding = new Thickness(8, 2), StrokeThickness = 0, HorizontalOptions = LayoutOptions.Start, Content = durumMetni };
            rozet.SetBinding(VisualElement.BackgroundColorProperty, nameof(TalepSatiri.RozetRenk));

            var oncelik = new Label { FontSize = 12 };
            oncelik.SetBinding(Label.TextProperty, nameof(TalepSatiri.OncelikMetni), stringFormat: "{0} öncelik");

            var alt = new Label { FontSize = 12 };
            alt.SetBinding(Label.TextProperty, nameof(TalepSatiri.AltMetin));

            var red = new Label { FontSize = 12, TextColor = Colors.DarkRed };
            red.SetBinding(Label.TextProperty, nameof(TalepSatiri.RedNedeni), stringFormat: "Red: {0}");
            red.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatiri.RedVar));

            var duzenle = new Button { Text = "Düzenle" };
            duzenle.SetBinding(Button.CommandProperty, VmBaglantisi(nameof(TaleplerimViewModel.DuzenleCommand)));
            duzenle.SetBinding(Button.CommandParameterProperty, ".");
            var sil = new Button { Text = "Sil" };
            sil.SetBinding(Button.CommandProperty, VmBaglantisi(nameof(TaleplerimViewModel.SilCommand)));
            sil.SetBinding(Button.CommandParameterProperty, ".");
            var taslakIslemleri = new HorizontalStackLayout { Spacing = 8, Children = { duzenle, sil } };
            taslakIslemleri.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatiri.TaslakMi));

            var kart = new Border
            {
                Margin = new Thickness(12, 6),
                Padding = 12,
                Content = new VerticalStackLayout
                {
                    Spacing = 4,
                    Children = { no, new HorizontalStackLayout { Spacing = 8, Children = { rozet, oncelik } }, alt, red, taslakIslemleri }
                }
            };
            var detay = new TapGestureRecognizer();
            detay.SetBinding(TapGestureRecognizer.CommandProperty, VmBaglantisi(nameof(TaleplerimViewModel.DetayCommand)));
            detay.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            kart.GestureRecognizers.Add(detay);
            return kart;
        });

        var yenile = new RefreshView { Content = liste };
        // Tek yönlü: yükleme göstergeyi açar; gösterge açılınca çalışan komut, süren yüklemeyi tekrarlamaz.
        yenile.SetBinding(RefreshView.IsRefreshingProperty, nameof(TaleplerimViewModel.Yukleniyor), BindingMode.OneWay);
        yenile.SetBinding(RefreshView.CommandProperty, nameof(TaleplerimViewModel.YukleCommand));

        var kok = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Star) } };
        kok.Add(baslik, 0, 0);
        kok.Add(durum, 0, 1);
        kok.Add(bos, 0, 2);
        kok.Add(yenile, 0, 3);
        Content = kok;
    }
}
