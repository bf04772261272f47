/*
 * Checks GenelModulKaydi.BaslangicModulu against a stored preference. Each test gets a fresh
 * Essentials store, and parallel runs are off across the assembly because tests share static
 * session and preference state.
 */
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Services;
using CYRIVIA.Mobile.Services.Api;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KRAL.Tests;

public class GenelModulKaydiTests
{
    public GenelModulKaydiTests() => KRAL.Telefon.Essentials.Kur(Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json"));

    private static void Giris(int userId, params string[] izinler)
    {
        MobileSession.LoadFromMe(new MeDto
        {
            UserId = userId, Username = "u" + userId,
            Permissions = izinler.Select(k => new IzinDto { Code = k, R = true }).ToList(),
        });
        Preferences.Set("UserId", userId);
    }

    [Fact]
    public void BaslangicModulu_YetkiGidinceKaldirilmisOlur()
    {
        Giris(7);
        Preferences.Set(GenelModulKaydi.TercihAnahtari(7), "TALEPLER");
        // User 7 holds no permissions, so the stored TALEPLER choice is expected to give null
        // together with true.
        Assert.Equal((null, true), GenelModulKaydi.BaslangicModulu());
    }
}
