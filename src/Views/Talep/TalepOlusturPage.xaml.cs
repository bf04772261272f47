using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

// Shell sorgu değerlerini sayfaya verir; taslak kimliği görünüm modeline iletilir.
[QueryProperty(nameof(Duzenle), "duzenle")]
public partial class TalepOlusturPage : ContentPage
{
    private readonly TalepOlusturViewModel _vm;

    public TalepOlusturPage(TalepOlusturViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    public int Duzenle { set => _vm.DuzenleId = value; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.BirimleriYukleAsync();
    }
}
