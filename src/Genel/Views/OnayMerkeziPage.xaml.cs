/*
 * Binds the injected approval view model and reloads it with YukleAsync whenever the page appears.
 * On the back tap it returns one Shell level and swallows any navigation error.
 */
using CYRIVIA.Mobile.Genel.ViewModels;
using Microsoft.Maui.Controls;

namespace CYRIVIA.Mobile.Genel.Views;

public partial class OnayMerkeziPage : ContentPage
{
    private readonly OnayMerkeziViewModel _vm;

    public OnayMerkeziPage(OnayMerkeziViewModel vm)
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
