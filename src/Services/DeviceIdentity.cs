using Android.Provider;

namespace CYRIVIA.Mobile.Services;

/// <summary>
/// Sunucu tarafında tablet başına benzersizlik için istemci anahtarı.
/// Önce Android ANDROID_ID, alınamazsa cihaz adı ve modeli kullanılır.
/// </summary>
public static class DeviceIdentity
{
    private const string TercihAnahtari = "CihazIstemciAnahtari";

    private static string? _cached;

    public static string GetClientKey()
    {
        if (_cached != null) return _cached;

        try
        {
            // Android sabit cihaz kimliği (ANDROID_ID)
            var androidId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
            if (!string.IsNullOrWhiteSpace(androidId))
                return _cached = androidId!;
        }
        catch { }

        var dInfo = Microsoft.Maui.Devices.DeviceInfo.Current;
        return _cached = $"{dInfo.Name}-{dInfo.Model}".Trim('-');
    }
}
