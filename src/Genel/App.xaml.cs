/*
 * Loads the app's XAML resources, applies ThemeService's theme, then opens one window whose root
 * is AppShell.
 */
using CYRIVIA.Mobile.Services;

namespace CYRIVIA.Mobile.Genel;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        ThemeService.Apply();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(new AppShell());
}
