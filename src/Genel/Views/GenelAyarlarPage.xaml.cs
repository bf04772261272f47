/*
 * Settings page that gets its view model through the constructor, reloads it each time it appears,
 * and offers back navigation.
 */
namespace CYRIVIA.Mobile.Genel.Views;

using CYRIVIA.Mobile.Genel.ViewModels;
using Microsoft.Maui.Controls;

public partial class GenelAyarlarPage : ContentPage
{
    private readonly GenelAyarlarViewModel _vm;

    public GenelAyarlarPage(GenelAyarlarViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the data is refreshed when the user returns to the page.
        _vm.Yukle();
    }

    private async void OnBackTapped(object sender, EventArgs e)
    {
        // Goes up one level; errors are swallowed so the async void handler cannot crash the app.
        try { await Shell.Current.GoToAsync(".."); } catch { }
    }
}
