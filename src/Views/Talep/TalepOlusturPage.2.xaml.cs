using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepOlusturPage : ContentPage
{
    private object Kaynak(string anahtar) =>
        Resources.TryGetValue(anahtar, out var deger) ? deger : Application.Current!.Resources[anahtar];

    private DataTemplate UrunSonucuSablonu() => new DataTemplate(() =>
    {
        var satir = new Grid
        {
            Padding = new Thickness(4, 6),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var dokunma = new TapGestureRecognizer();
        dokunma.SetBinding(TapGestureRecognizer.CommandProperty,
            new Binding("UrunSecCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TalepOlusturViewModel))));
        dokunma.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        satir.GestureRecognizers.Add(dokunma);

        var adEtiketi = new Label
        {
            FontSize = (double)Kaynak("FontSmall"),
            LineBreakMode = LineBreakMode.TailTruncation
        };
        adEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(BarkodCozumu.Ad)));
        adEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)Kaynak("TextPrimary"), (Color)Kaynak("TextPrimaryDark"));

        var kodEtiketi = new Label
        {
            FontSize = (double)Kaynak("FontMicro")
        };
        kodEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)Kaynak("TextHint"), (Color)Kaynak("TextHintDark"));
        kodEtiketi.SetBinding(Label.TextProperty, new MultiBinding
        {
            StringFormat = "{0} · {1}",
            Bindings =
            {
                new Binding(nameof(BarkodCozumu.Kod)),
                new Binding(nameof(BarkodCozumu.TemelBirimKodu))
            }
        });

        var bilgiler = new VerticalStackLayout
        {
            Spacing = 0
        };
        Grid.SetColumn(bilgiler, 0);
        bilgiler.Children.Add(adEtiketi);
        bilgiler.Children.Add(kodEtiketi);
        satir.Children.Add(bilgiler);

        var ekleEtiketi = new Label
        {
            Text = "＋",
            FontSize = 22,
            VerticalOptions = LayoutOptions.Center,
            TextColor = (Color)Kaynak("Success")
        };
        Grid.SetColumn(ekleEtiketi, 1);
        satir.Children.Add(ekleEtiketi);

        return satir;
    });
}
