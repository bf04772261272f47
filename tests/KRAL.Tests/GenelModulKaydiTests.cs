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
    public void BaslangicModulu_KullaniciBasinaSecilir_YetkiGidinceKaldirilmisOlur()
    {
        Giris(7, "PURCH.REQUISITIONS.VIEW");
        Preferences.Set(GenelModulKaydi.TercihAnahtari(7), "TALEPLER");
        Assert.Equal("taleppanel", GenelModulKaydi.BaslangicModulu().Modul?.Rota);

        // another user on the same device has no choice: the dashboard
        Giris(8, "PURCH.REQUISITIONS.VIEW");
        Assert.Equal((null, false), GenelModulKaydi.BaslangicModulu());

        // the permission is gone: the choice is reported as removed
        Giris(7);
        Assert.Equal((null, true), GenelModulKaydi.BaslangicModulu());
    }
}
