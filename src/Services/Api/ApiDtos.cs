/*
 * Holds the shapes of data exchanged with the API: a generic result wrapper built through three
 * factory methods, an error body, a token response that carries the signed-in user, and that
 * user's permission entries. The error body's readable text comes from Error and falls back to
 * Mesaj when Error is blank. MeDto.Izin answers a permission question in one of two ways. An admin
 * always passes. Anyone else is checked by finding the entry whose Code matches and reading the
 * flag for the requested action letter.
 */
using System.Text.Json.Serialization;

namespace CYRIVIA.Mobile.Services.Api;

/// <summary>
/// Servisten okunmuş sonuç. DegismediMi → true ise Veri boş kalır.
/// </summary>
public class ApiSonuc<T>
{
    public bool    BasariliMi      { get; init; }
    public T?      Veri            { get; init; }
    public string? Hata            { get; init; }
    public int     DurumKodu       { get; init; }
    public bool    TekrarOynatildi { get; init; }
    public bool    DegismediMi     { get; init; }

    /// <summary>
    /// Success always reports status 200. The tekrar argument only sets the TekrarOynatildi flag.
    /// </summary>
    public static ApiSonuc<T> Basarili(T veri, bool tekrar = false) =>
        new() { BasariliMi = true, Veri = veri, TekrarOynatildi = tekrar, DurumKodu = 200 };

    public static ApiSonuc<T> Basarisiz(string hata, int kod) =>
        new() { BasariliMi = false, Hata = hata, DurumKodu = kod };

    /// <summary>
    /// This counts as success with status 304 but leaves Veri at its default value, so callers must
    /// check DegismediMi before reading Veri.
    /// </summary>
    public static ApiSonuc<T> Degismedi() =>
        new() { BasariliMi = true, DegismediMi = true, DurumKodu = 304 };
}

public class ApiHatasi
{
    public string? Code { get; set; }
    public string? Error { get; set; }

    public string? Mesaj { get; set; }

    /// <summary>Okunabilir tek cümle. Error boşsa Mesaj'a düşer.</summary>
    public string? Aciklama =>
        string.IsNullOrWhiteSpace(Error) ? Mesaj : Error;
}

public class TokenYaniti
{
    public string   AccessToken  { get; set; } = "";
    public string?  RefreshToken { get; set; }
    public int      ExpiresIn    { get; set; }
    public MeDto?   Me           { get; set; }
}

/// <summary>Oturum açan kullanıcı. IsAdmin→bütün izin.</summary>
public class MeDto
{
    public int     UserId               { get; set; }
    public string  Username             { get; set; } = "";
    public string  FullName             { get; set; } = "";
    public bool    IsAdmin              { get; set; }
    public List<string> Roles           { get; set; } = new();
    public string  RoleDisplay          { get; set; } = "";
    public DateTime ServerTimeUtc       { get; set; }
    public List<IzinDto> Permissions    { get; set; } = new();

    public bool SalesMobileEnabled { get; set; }

    public int? EmployeeId { get; set; }
    public bool MustChangePassword { get; set; }

    /// <summary>
    /// Eylem: C/R/U/D/A/E. Kod bulunmazsa false; yönetici her zaman true.
    /// </summary>
    public bool Izin(string kod, char eylem = 'R')
    {
        if (IsAdmin) return true;
        // Codes are compared ignoring case, so 'orders' matches 'ORDERS'. Only the first matching
        // entry is used, so later entries with the same code are ignored.
        var i = Permissions.FirstOrDefault(p => string.Equals(p.Code, kod,
            StringComparison.OrdinalIgnoreCase));
        if (i == null) return false;
        // Action letters are case-sensitive: 'r' falls to the default branch and returns false
        // even when R is set.
        return eylem switch
        {
            'C' => i.C, 'R' => i.R, 'U' => i.U,
            'D' => i.D, 'A' => i.A, 'E' => i.E,
            _ => false
        };
    }
}

public class IzinDto
{
    public string Code { get; set; } = "";
    public bool C { get; set; }
    public bool R { get; set; }
    public bool U { get; set; }
    public bool D { get; set; }
    public bool A { get; set; }
    public bool E { get; set; }
}
