/*
 * Binds the injected login view model and, each time the page appears, lets it try to restore an
 * earlier session.
 */
using CYRIVIA.Mobile.Genel.ViewModels;

namespace CYRIVIA.Mobile.Genel.Views;

public partial class GenelLoginPage : ContentPage
{
    private readonly GenelLoginViewModel _vm;

    public GenelLoginPage(GenelLoginViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.TryRestoreSessionAsync();
    }
}
