using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepDetayPage : ContentPage
{
    public TalepDetayPage(TalepDetayViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
