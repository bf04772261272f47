/*
 * Stores the chosen app theme as "System", "Light" or "Dark" in Preferences and applies it to the
 * running application. Any other stored value behaves as System.
 */
namespace CYRIVIA.Mobile.Services;

public static class ThemeService
{
    private const string Key = "AppTheme";

    public static string Current => Preferences.Get(Key, "System");

    public static void Apply()
    {
        var app = Application.Current;
        // Before an Application exists nothing is applied, although Set has already stored the
        // choice.
        if (app == null) return;
        app.UserAppTheme = Current switch
        {
            "Light" => AppTheme.Light,
            "Dark" => AppTheme.Dark,
            _ => AppTheme.Unspecified
        };
    }

    public static void Set(string theme)
    {
        Preferences.Set(Key, theme);
        Apply();
    }

    public static string Cycle()
    {
        // The cycle order is System → Light → Dark → System.
        var next = Current switch
        {
            "System" => "Light",
            "Light" => "Dark",
            _ => "System"
        };
        Set(next);
        return next;
    }

    public static string Label => Current switch
    {
        "Light" => "Açık",
        "Dark" => "Koyu",
        _ => "Sistem"
    };

    public static string Icon => Current switch
    {
        "Light" => "☀",
        "Dark" => "🌙",
        _ => "⚙"
    };
}
