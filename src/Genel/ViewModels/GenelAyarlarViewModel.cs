/*
 * Backs the general settings screen. Yukle fills Moduller with the visible modules from
 * GenelModulKaydi and restores the signed-in user's saved start module from Preferences. Changing
 * SeciliModul later runs OnSeciliModulChanged, which saves the new choice under a per-user key and
 * shows a toast. The _yukleniyor flag keeps the selection made during loading from being written
 * back. The view model also cycles the theme and opens the app's store page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace CYRIVIA.Mobile.Genel.ViewModels;

public partial class GenelAyarlarViewModel : ObservableObject
{
    public ObservableCollection<GenelModulTanimi> Moduller { get; } = new();

    [ObservableProperty]
    private GenelModulTanimi? _seciliModul;

    /// <summary>
    /// True only while Yukle runs, so the selection it restores is neither saved again nor
    /// announced.
    /// </summary>
    private bool _yukleniyor;

    public string AppVersionText =>
        $"v{Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString} · Örnek Ticaret";

    public string ThemeLabel => ThemeService.Label;

    public string ThemeIcon => ThemeService.Icon;

    [RelayCommand]
    private async Task MagazayiAcAsync()
    {
        try
        {
            var pkg = Microsoft.Maui.ApplicationModel.AppInfo.Current.PackageName;
            // iOS gets a store-app scheme link; every other platform gets a web link built from
            // the package name.
            var uri = DeviceInfo.Current.Platform == DevicePlatform.iOS
                ? "itms-apps://apps.apple.com/app/id0000000000"
                : $"https://play.google.com/store/apps/details?id={pkg}";
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(uri);
        }
        catch
        {
            // Any exception from building the link or from OpenAsync ends in this toast instead of
            // leaving the command.
            await ToastHelper.Bilgi("Mağaza açılamadı — uygulamayı mağazadan güncelleyin.");
        }
    }

    public GenelAyarlarViewModel()
    {
        Yukle();
    }

    public void Yukle()
    {
        _yukleniyor = true;
        Moduller.Clear();
        foreach (var m in GenelModulKaydi.Moduller.Where(x => x.Gorunur()))
            Moduller.Add(m);

        // A missing or non-positive UserId means there is no signed-in user, so the "PANO" default
        // is used without reading a saved key.
        var userId = Preferences.Get("UserId", 0);
        var kod = userId > 0
            ? Preferences.Get(GenelModulKaydi.TercihAnahtari(userId), "PANO")
            : "PANO";
        // If the saved code matches no visible module, the first visible module is chosen; with an
        // empty list the selection becomes null.
        SeciliModul = Moduller.FirstOrDefault(m => m.Kod == kod) ?? Moduller.FirstOrDefault();
        _yukleniyor = false;
    }

    [RelayCommand]
    private void CycleTheme()
    {
        ThemeService.Cycle();
        // Label and Icon are read from ThemeService, so bindings learn of the change only through
        // these notifications.
        OnPropertyChanged(nameof(ThemeLabel));
        OnPropertyChanged(nameof(ThemeIcon));
    }

    partial void OnSeciliModulChanged(GenelModulTanimi? value)
    {
        if (_yukleniyor || value is null) return;
        var userId = Preferences.Get("UserId", 0);
        // Without a user there is no key to save under, so the choice is not kept.
        if (userId <= 0) return;
        Preferences.Set(GenelModulKaydi.TercihAnahtari(userId), value.Kod);
        _ = ToastHelper.Bilgi(value.Kod == "PANO"
            ? "Girişte Ana Pano açılacak."
            : $"Girişte '{value.Ad}' açılacak.");
    }
}
