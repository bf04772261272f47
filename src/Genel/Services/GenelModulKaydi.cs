using Microsoft.Maui.Storage;

namespace CYRIVIA.Mobile.Genel.Services;

/// <summary>Genel Kullanım uygulamasının bir mini-modülü: kod, ad, rota ve görünürlük koşulu.</summary>
public sealed record GenelModulTanimi(string Kod, string Ad, string Rota, Func<bool> Gorunur);

/// <summary>Genel Kullanım mini-modül kaydı ve kullanıcı BAŞINA seçilen başlangıç modülü
/// (tercih anahtarı girişli kullanıcıya göre tutulur).</summary>
public static class GenelModulKaydi
{
    /// <summary>
    /// The key includes the user id so each user on a shared device keeps their own choice, e.g.
    /// user 42 reads "BaslangicModulu:42".
    /// </summary>
    public static string TercihAnahtari(int userId) => $"BaslangicModulu:{userId}";

    /// <summary>Girişli kullanıcının Preferences'taki başlangıç modülü; seçim yoksa ya da "PANO" ise
    /// modül null döner. Seçili modül artık görünür değilse <c>Kaldirilmis</c> true olur.</summary>
    public static (GenelModulTanimi? Modul, bool Kaldirilmis) BaslangicModulu()
    {
        int userId = Preferences.Get("UserId", 0);
        // A missing UserId reads as 0, so with no logged-in user there is no stored choice to look
        // up.
        if (userId <= 0) return (null, false);
        string? kod = Preferences.Get(TercihAnahtari(userId), "");
        if (string.IsNullOrEmpty(kod) || kod == "PANO") return (null, false);

        var modul = Moduller.FirstOrDefault(m => m.Kod == kod);
        // PANO has an empty Rota, and a code no longer in the list also falls back to the
        // dashboard, both without the Kaldirilmis flag.
        if (modul is null || string.IsNullOrEmpty(modul.Rota)) return (null, false);
        // Visibility is checked on every call, so a permission lost after the choice was made
        // yields Kaldirilmis true while the stored key stays as it is.
        if (!modul.Gorunur())
        {
            return (null, true);
        }
        return (modul, false);
    }

    public static IReadOnlyList<GenelModulTanimi> Moduller { get; } =
    [
        new GenelModulTanimi("PANO", "Ana Pano", "", () => true),
        new GenelModulTanimi("TALEPLER", "Talepler", "taleppanel",
            () => CYRIVIA.Mobile.Services.MobileSession.HasPermission("PURCH.REQUISITIONS.VIEW")),
        new GenelModulTanimi("DESTEK", "Destek", "destekpanel", () => true),
        new GenelModulTanimi("ONAYLAR", "Onay Merkezi", "onaymerkezi",
            () => CYRIVIA.Mobile.Services.MobileSession.HasPermission("PURCH.REQUISITIONS.VIEW", 'A')),
        new GenelModulTanimi("PDKS", "PDKS", "pdks",
            () => CYRIVIA.Mobile.Services.MobileSession.HasPermission("HR.PDKS.VIEW")),
    ];
}
