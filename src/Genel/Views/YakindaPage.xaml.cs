/*
 * Shows a placeholder page whose heading comes from the URL-unescaped baslik query parameter,
 * falling back to the default text.
 */
using Microsoft.Maui.Controls;

namespace CYRIVIA.Mobile.Genel.Views
{
    [QueryProperty(nameof(Baslik), "baslik")]
    public partial class YakindaPage : ContentPage
    {
        private string _baslik = "Yakında";
        public string Baslik
        {
            get => _baslik;
            set
            {
                // Null, empty or whitespace-only values restore the default; for example,
                // Yeni%20Sayfa becomes Yeni Sayfa.
                _baslik = string.IsNullOrWhiteSpace(value) ? "Yakında" : Uri.UnescapeDataString(value);
                if (BaslikLabel != null) BaslikLabel.Text = _baslik;
            }
        }

        public YakindaPage()
        {
            InitializeComponent();
            BaslikLabel.Text = _baslik;
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            // The double-dot route goes one level back.
            try { await Shell.Current.GoToAsync(".."); }
            catch { }
        }
    }
}
