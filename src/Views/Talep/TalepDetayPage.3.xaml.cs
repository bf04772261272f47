using Microsoft.Maui.Controls;
using CYRIVIA.Mobile.ViewModels.TalepYonetimi;
using CYRIVIA.Mobile.Services.Api;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepDetayPage : ContentPage
{
    public TalepDetayPage(TalepDetayVM vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
