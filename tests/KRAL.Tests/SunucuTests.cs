using CYRIVIA.Mobile.Services.Api;

namespace KRAL.Tests;

[Collection("Sunucu")]
public class SunucuTests(SunucuFixture sunucu)
{
    [Fact]
    public async Task Giris_UygulamaninIstemcisiyle_YanlisParolaSunucununCumlesiniVerir()
    {
        KRAL.Telefon.Essentials.Kur(Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json"));
        CyriviaApiClient.ApiAdresiAyarla(sunucu.Adres);
        var api = new CyriviaApiClient(new HttpClient());

        var yanlis = await api.GirisAsync("ali", "yanlis");
        Assert.Equal((401, "Kullanıcı adı veya şifre hatalı."), (yanlis.DurumKodu, yanlis.Hata));

        Assert.True((await api.GirisAsync("ali", "ali123")).BasariliMi);
        Assert.Equal("Ali Yılmaz", api.Ben!.FullName);
        Assert.True(api.Ben.Izin("PURCH.REQUISITIONS.VIEW", 'D'));
        Assert.False(api.Ben.Izin("PURCH.REQUISITIONS.VIEW", 'A'));
    }
}
