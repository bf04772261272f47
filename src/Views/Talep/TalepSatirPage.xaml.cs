using System.ComponentModel;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepSatirPage : ContentPage
{
    private View IrtibatVeGecmisBolumu()
    {
        var irtibatSecici = new Picker
        {
            ItemDisplayBinding = new Binding(nameof(IrtibatM.Ad))
        };
        irtibatSecici.SetBinding(Picker.ItemsSourceProperty, nameof(TalepSatirViewModel.Irtibatlar));
        irtibatSecici.SetBinding(Picker.SelectedItemProperty, nameof(TalepSatirViewModel.SeciliIrtibat), BindingMode.TwoWay);

        var serbestFirma = new Entry();
        serbestFirma.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestFirma), BindingMode.TwoWay);

        var serbestKisi = new Entry();
        serbestKisi.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestKisi), BindingMode.TwoWay);

        var serbestTelefon = new Entry();
        serbestTelefon.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestTelefon), BindingMode.TwoWay);

        var serbestEposta = new Entry();
        serbestEposta.SetBinding(Entry.TextProperty, nameof(TalepSatirViewModel.SerbestEposta), BindingMode.TwoWay);

        var serbestNot = new Editor();
        serbestNot.SetBinding(Editor.TextProperty, nameof(TalepSatirViewModel.SerbestNot), BindingMode.TwoWay);

        var serbestBolum = new VerticalStackLayout
        {
            serbestFirma,
            serbestKisi,
            serbestTelefon,
            serbestEposta,
            serbestNot
        };
        serbestBolum.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.SerbestSekme));

        var adayEkle = new Button();
        adayEkle.SetBinding(Button.CommandProperty, nameof(TalepSatirViewModel.AdayEkleCommand));

        var gecmisYukleniyor = new ActivityIndicator();
        gecmisYukleniyor.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TalepSatirViewModel.GecmisYukleniyor));
        gecmisYukleniyor.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.GecmisYukleniyor));

        var gecmisBos = new Label();
        gecmisBos.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.GecmisBos));

        var sonAlisTarih = new Label();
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

        var fiyatGecmisi = new VerticalStackLayout();
        fiyatGecmisi.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.FiyatGecmisiVar));
        fiyatGecmisi.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.FiyatGecmisi");

        var anlasmalar = new VerticalStackLayout();
        anlasmalar.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.AnlasmaVar));
        anlasmalar.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.Anlasmalar");

        var oncekiTalepler = new VerticalStackLayout();
        oncekiTalepler.SetBinding(VisualElement.IsVisibleProperty, nameof(TalepSatirViewModel.OncekiTalepVar));
        oncekiTalepler.SetBinding(BindableLayout.ItemsSourceProperty, "Gecmis.OncekiTalepler");

        var gecmis = new VerticalStackLayout
        {
            sonAlis,
            fiyatGecmisi,
            anlasmalar,
            oncekiTalepler
        };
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
