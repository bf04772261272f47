/*
 * Binds the injected view model and asks it to reload through YukleAsync every time the page
 * appears. On the back tap it goes back one Shell level and ignores navigation errors.
 */
using CYRIVIA.Mobile.Genel.ViewModels.Destek;
using Microsoft.Maui.Controls;

namespace CYRIVIA.Mobile.Genel.Views.Destek;

public partial class DestekHavuzPage : ContentPage
{
    private readonly DestekHavuzViewModel _vm;

    public DestekHavuzPage(DestekHavuzViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.YukleAsync();
    }

    private async void OnBackTapped(object? sender, EventArgs e)
    {
        try { await Shell.Current.GoToAsync(".."); } catch { }
    }
}
