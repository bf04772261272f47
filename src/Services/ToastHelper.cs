/*
 * Shows short toast messages. Basari plays the success tone and vibration first, and any error
 * while showing the toast is swallowed.
 */
using CommunityToolkit.Maui.Alerts;

namespace CYRIVIA.Mobile.Services;

public static class ToastHelper
{
    public static async Task Basari(string mesaj)
    {
        BeepService.SaveSuccess();
        await Goster(mesaj);
    }

    public static Task Bilgi(string mesaj) => Goster(mesaj);

    private static async Task Goster(string mesaj)
    {
        try
        {
            var toast = Toast.Make(mesaj, CommunityToolkit.Maui.Core.ToastDuration.Short, 16);
            await toast.Show();
        }
        catch { }
    }
}
