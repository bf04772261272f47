/*
 * A page whose XAML bindings resolve against the view model passed to its constructor.
 */
using CYRIVIA.Mobile.ViewModels.Talep;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepPanelPage : ContentPage
{
    public TalepPanelPage(TalepPanelViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
