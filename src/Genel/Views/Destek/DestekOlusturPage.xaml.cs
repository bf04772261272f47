/*
 * Code-behind for a page that takes its view model by injection and binds to it; a back tap pops
 * one Shell navigation level.
 */
using CYRIVIA.Mobile.Genel.ViewModels.Destek;

namespace CYRIVIA.Mobile.Genel.Views.Destek
{
    public partial class DestekOlusturPage : ContentPage
    {
        public DestekOlusturPage(DestekOlusturViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            try
            {
                // Any navigation error is swallowed, so a failed pop leaves the page open.
                await Shell.Current.GoToAsync("..");
            }
            catch { }
        }
    }
}
