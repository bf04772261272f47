/*
 * Code-behind for a page that keeps its injected view model in a field so it can ask it to refresh
 * each time the page appears; a back tap pops one Shell level.
 */
using CYRIVIA.Mobile.Genel.ViewModels.Destek;

namespace CYRIVIA.Mobile.Genel.Views.Destek
{
    public partial class DestekPanelPage : ContentPage
    {
        private readonly DestekPanelViewModel _vm;

        public DestekPanelPage(DestekPanelViewModel vm)
        {
            InitializeComponent();
            BindingContext = _vm = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from another page, so the data is
            // reloaded each time.
            _vm.Yenile();
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("..");
            }
            catch { }
        }
    }
}
