/*
 * A page bound to an injected view model that refreshes permissions each time it appears, then
 * starts an async scheduling call.
 */
using CYRIVIA.Mobile.Genel.ViewModels;
using Microsoft.Maui.Controls;

namespace CYRIVIA.Mobile.Genel.Views;

public partial class GenelPanoPage : ContentPage
{
    private readonly GenelPanoViewModel _vm;

    public GenelPanoPage(GenelPanoViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.RefreshPermissions();
        // The task is discarded, so OnAppearing returns without waiting for it to finish.
        _ = _vm.PdksHatirlatmalariniPlanlaAsync(); // PDKS bildirimlerini yenile
    }
}
