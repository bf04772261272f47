/*
 * Shows a page bound to an injected view model and keeps the hardware back button from leaving it.
 */
using CYRIVIA.Mobile.Genel.ViewModels;

namespace CYRIVIA.Mobile.Genel.Views
{
    public partial class SifreDegistirPage : ContentPage
    {
        public SifreDegistirPage(SifreDegistirViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled.
            return true;
        }
    }
}
