// Phone stand-in: the MAUI Essentials that throw on plain net10.0 (Preferences, SecureStorage, AppInfo,
// DeviceInfo, Launcher, Vibration, Clipboard), installed through their non-public SetDefault/SetCurrent.
// Preferences and SecureStorage are kept in one JSON file, so a restart finds the stored session.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace KRAL.Telefon;

/// <summary>
/// Keeps Preferences and SecureStorage values as two dictionaries in one JSON file, rewritten whole
/// on each save. It also installs these, together with fixed app and device details, a launcher, a
/// vibration and a clipboard, in place of the platform ones.
/// </summary>
public sealed class DosyaDeposu
{
    private readonly string _yol;
    private readonly object _kilit = new();
    public Dictionary<string, string> Tercihler { get; } = new();
    public Dictionary<string, string> Gizli { get; } = new();

    public DosyaDeposu(string yol)
    {
        _yol = yol;
        if (!File.Exists(yol)) return;
        var d = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(yol));
        foreach (var kv in d?.GetValueOrDefault("tercihler") ?? new()) Tercihler[kv.Key] = kv.Value;
        foreach (var kv in d?.GetValueOrDefault("gizli") ?? new()) Gizli[kv.Key] = kv.Value;
    }

    public void Kaydet()
    {
        lock (_kilit)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_yol))!);
            File.WriteAllText(_yol, JsonSerializer.Serialize(new Dictionary<string, Dictionary<string, string>>
            { ["tercihler"] = Tercihler, ["gizli"] = Gizli }));
        }
    }
}

public sealed class DosyaTercihleri(DosyaDeposu depo) : IPreferences
{
    private static string A(string key, string? sharedName) => sharedName is null ? key : sharedName + "/" + key;

    public bool ContainsKey(string key, string? sharedName = null) => depo.Tercihler.ContainsKey(A(key, sharedName));

    public void Remove(string key, string? sharedName = null)
    {
        if (depo.Tercihler.Remove(A(key, sharedName))) depo.Kaydet();
    }

    /// <summary>
    /// The shared name is ignored, so every preference is cleared; MAUI clears only that shared
    /// container.
    /// </summary>
    public void Clear(string? sharedName = null)
    {
        depo.Tercihler.Clear();
        depo.Kaydet();
    }

    /// <summary>
    /// Any type is accepted and stored as JSON, whereas MAUI throws NotSupportedException for types
    /// it does not store.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        depo.Tercihler[A(key, sharedName)] = JsonSerializer.Serialize(value);
        depo.Kaydet();
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        if (!depo.Tercihler.TryGetValue(A(key, sharedName), out var json)) return defaultValue;
        try { return JsonSerializer.Deserialize<T>(json)!; } catch { return defaultValue; }
    }
}

public sealed class DosyaGizliDepo(DosyaDeposu depo) : ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(depo.Gizli.GetValueOrDefault(key));

    public Task SetAsync(string key, string value)
    {
        depo.Gizli[key] = value;
        depo.Kaydet();
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var silindi = depo.Gizli.Remove(key);
        depo.Kaydet();
        return silindi;
    }

    public void RemoveAll()
    {
        depo.Gizli.Clear();
        depo.Kaydet();
    }
}

public sealed class TelefonBilgisi : IAppInfo, IDeviceInfo
{
    public string PackageName => "com.kral.genel";
    public string Name => "KRAL";
    public string VersionString => "1.0.0";
    public Version Version => new(1, 0, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public string Model => "Telefon";
    public string Manufacturer => "KRAL";
    string IDeviceInfo.Name => "kral-telefon";
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>Launcher: the phone has no browser; the address opened is kept and told.</summary>
public sealed class TelefonAcici : ILauncher
{
    public List<Uri> Acilanlar { get; } = new();
    public event Action<string>? Acildi;
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Acilanlar.Add(uri);
        Acildi?.Invoke(uri.ToString());
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

public sealed class TelefonTitresimi : IVibration
{
    public bool IsSupported => true;
    /// <summary>
    /// Does nothing, though IsSupported reports true.
    /// </summary>
    public void Vibrate() { }
    public void Vibrate(TimeSpan duration) { }
    public void Cancel() { }
}

public sealed class TelefonPanosu : IClipboard
{
    private string? _metin;
    public bool HasText => !string.IsNullOrEmpty(_metin);
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public Task<string?> GetTextAsync() => Task.FromResult(_metin);

    public Task SetTextAsync(string? text)
    {
        _metin = text;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}

public static class Essentials
{
    public static TelefonAcici Acici { get; } = new();
    public static TelefonPanosu Pano { get; } = new();

    /// <summary>Installs the phone's Essentials; <paramref name="depoYolu"/> is the file that keeps
    /// Preferences and SecureStorage.</summary>
    public static void Kur(string depoYolu)
    {
        var depo = new DosyaDeposu(depoYolu);
        var bilgi = new TelefonBilgisi();
        Ata(typeof(Preferences), "SetDefault", new DosyaTercihleri(depo));
        Ata(typeof(SecureStorage), "SetDefault", new DosyaGizliDepo(depo));
        Ata(typeof(AppInfo), "SetCurrent", bilgi);
        Ata(typeof(DeviceInfo), "SetCurrent", bilgi);
        Ata(typeof(Launcher), "SetDefault", Acici);
        Ata(typeof(Vibration), "SetDefault", new TelefonTitresimi());
        Ata(typeof(Clipboard), "SetDefault", Pano);
    }

    private static void Ata(Type tip, string ad, object deger) =>
        tip.GetMethod(ad, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [deger]);
}
