/*
 * Page bound to its injected view model, which it uses to run BirimleriYukleAsync each time the
 * page appears.
 */
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepOlusturPage : ContentPage
{
    private readonly TalepOlusturViewModel _vm;

    public TalepOlusturPage(TalepOlusturViewModel vm)
    {
        InitializeComponent();
        // The field and the binding share one instance, so loads land in the bound view model.
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.BirimleriYukleAsync();
    }
}
