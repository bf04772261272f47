using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Alerts;
using CYRIVIA.Mobile.Genel.ViewModels;
using CYRIVIA.Mobile.Services.Api;
using KRAL.Telefon;
using Plugin.LocalNotification;

namespace KRAL.Tests;

/// <summary>Jobs 8 (support), 14 (approval centre) and 15 (PDKS) on the phone stand-in, against the server stand-in.</summary>
[Collection("Sunucu")]
public class OnayPdksDestekTests(SunucuFixture sunucu)
{
    private readonly SiraliKullanici _kullanici = new();

    /// <summary>
    /// This is the latest toast in a list shared by all tests, so it only means something right
    /// after an action that shows one.
    /// </summary>
    private static string SonToast => Toast.Gosterilenler[^1];

    private async Task<Ekran> Giris(string ad, string sifre)
    {
        var ekran = await Ekran.Baslat(Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json"), sunucu.Adres, _kullanici);
        await ekran.Yaz("Kullanıcı adı", ad);
        await ekran.Yaz("Şifre", sifre);
        await ekran.Dokun("Giriş Yap");
        return ekran;
    }

    /// <summary>Taps the first button <paramref name="dugme"/> below the line holding <paramref name="satir"/> (a list row).</summary>
    private async Task Dokun(Ekran ekran, string satir, string dugme, string? cevap = null)
    {
        var satirlar = ekran.Yaz().Split('\n');
        // The search covers lines from the first one containing satir onward, looking for "[N]
        // <dugme>"; in "[12] <Üstlen>" it takes 12. First throws if no such button follows the
        // row, which fails the test.
        var no = satirlar.SkipWhile(s => !s.Contains(satir)).Select(s => Regex.Match(s, $@"\[(\d+)\] <{dugme}>")).First(m => m.Success).Groups[1].Value;
        if (cevap != null) _kullanici.Cevaplar.Enqueue(cevap);
        await ekran.Dokun(no);
    }

    [Fact]
    public async Task Destek_Olustur_Taleplerim_HavuzdaUstlenCoz_SahibiKapatir()
    {
        // A random six-character suffix keeps the title unique on the shared server, so tickets
        // from earlier runs never match.
        string baslik = "Yazıcı yok " + Guid.NewGuid().ToString("N")[..6];
        var ekran = await Giris("ali", "ali123");
        await ekran.Dokun("Destek");
        Assert.DoesNotContain("<Havuz>", ekran.Yaz());
        await ekran.Dokun("Destek Oluştur");
        // Saving with no title gives the local message. Choosing Teknik and typing a title then
        // saves, and the toast carries the new DST- number.
        await ekran.Dokun("Kaydet");
        Assert.Contains("Başlık gerekli — sorunu bir cümleyle özetleyin.", ekran.Yaz());
        await ekran.Dokun("Teknik");
        await ekran.Yaz("Başlık", baslik);
        await ekran.Dokun("Kaydet");
        Assert.StartsWith("Talebiniz alındı: DST-", SonToast);
        await ekran.Dokun("Taleplerim");
        // The ticket is expected under Taleplerim with the 🔧 mark before its title.
        Assert.Contains($"🔧 · {baslik}", ekran.Yaz());

        // Mehmet gets the pool. Taking the ticket shows Üstlendiklerim, and resolving it asks for
        // a note, answered "Kağıt değişti", after which the ticket leaves his list.
        ekran = await Giris("mehmet", "mehmet123");
        await ekran.Dokun("Destek");
        await ekran.Dokun("Havuz");
        await Dokun(ekran, baslik, "Üstlen");
        Assert.Contains("Üstlendiklerim", ekran.Yaz());
        await Dokun(ekran, baslik, "Çözüldü", "Kağıt değişti");
        Assert.Equal("Talep çözüldü olarak işaretlendi — sahibine bildirildi.", SonToast);
        Assert.DoesNotContain(baslik, ekran.Yaz());
        // This relies on a ticket titled "Monitör titriyor" already being in mehmet's list on the
        // server.
        await Dokun(ekran, "Monitör titriyor", "Çözüldü", ""); // not isteğe bağlı
        Assert.Equal("Talep çözüldü olarak işaretlendi — sahibine bildirildi.", SonToast);

        ekran = await Giris("ali", "ali123");
        await ekran.Dokun("Destek");
        await ekran.Dokun("Taleplerim");
        // The owner's line shows the status, the resolver and the note. Closing the ticket needs
        // an "evet" to the confirmation.
        Assert.Matches($"{baslik}.*Çözüldü · Mehmet Kaya · Kağıt değişti", ekran.Yaz());
        await Dokun(ekran, baslik, "Kapat", "evet");
        Assert.Matches($"{baslik}.*Kapalı", ekran.Yaz());
    }

    [Fact]
    public async Task OnayMerkezi_Onayla_GerekcesizRedReddedilir_GerekceyleReddet_YetkisizeKapali()
    {
        var ekran = await Giris("ali", "ali123");
        Assert.DoesNotContain("<Onaylar>", ekran.Yaz());
        // Ali's two requests are created and submitted through the app's own API service while he
        // is logged in, bypassing the screen, each with a fresh Guid.
        var operasyon = KRAL.Telefon.Telefon.Uygulama!.Services.GetRequiredService<OperasyonApiServisi>();
        var no = new List<string>();
        for (int i = 0; i < 2; i++)
        {
            var t = (await operasyon.TalepOlusturAsync(new TalepOlusturGovde
            {
                Oncelik = 3, Amac = "Onay testi",
                Satirlar = [new TalepSatirM { Ad = "Koli bandı", BirimKodu = "ADET", Miktar = 5 }],
            }, Guid.NewGuid().ToString())).Veri!;
            Assert.True((await operasyon.TalepGonderAsync(t.Id)).BasariliMi);
            no.Add(t.TalepNo);
        }
        // Ali has no Onaylar button, so the route is opened directly. Bekle awaits the navigation,
        // and the page then shows the permission message.
        await ekran.Bekle(Shell.Current.GoToAsync("onaymerkezi"));
        Assert.Contains("Bu işlem için yetkiniz yok.", ekran.Yaz());

        ekran = await Giris("ayse", "ayse123");
        await ekran.Dokun("Onaylar");
        // Ayşe sees each pending request as number · … · owner · Depo · row count · purpose.
        Assert.Matches($"{no[0]} · .* · Ali Yılmaz · Depo · 1 satır · Onay testi", ekran.Yaz());

        await Dokun(ekran, no[0], "Onayla", "evet");
        Assert.Equal(no[0] + " onaylandı — talep sahibine bildirildi.", SonToast);
        // A reason made of a single space is rejected like an empty one, so the request stays
        // listed for the next try with a real reason.
        await Dokun(ekran, no[1], "Reddet", " ");
        Assert.Equal("Red gerekçesi zorunludur.", SonToast);
        await Dokun(ekran, no[1], "Reddet", "Bütçe dışı");
        Assert.Equal(no[1] + " reddedildi — gerekçe talep sahibine iletildi.", SonToast);
        // Once decided, neither request number appears in the list any more.
        Assert.DoesNotMatch($"{no[0]}|{no[1]}", ekran.Yaz());
    }

    [Fact]
    public async Task Pdks_Bugun_CikisGirissizReddedilir_GirisCikis_AylikOzet_Hatirlatmalar()
    {
        var planli = LocalNotificationCenter.Current.Planlananlar;
        var ekran = await Giris("ali", "ali123");
        await ekran.Dokun("PDKS");
        // Before any punch, the entry and exit show dashes and only Vardiya Başlat is offered.
        Assert.Matches("Vardiya: Gündüz\\s+Giriş: —\\s+Çıkış: —[\\s\\S]*<Vardiya Başlat>", ekran.Yaz());

        // the Bitir button is hidden before a clock-in; its command is run as a stale screen would
        _kullanici.Cevaplar.Enqueue("evet");
        // The command is awaited through Bekle so the screen settles before the toast is read. The
        // "evet" queued above goes to any confirmation the command raises.
        await ekran.Bekle(((PdksViewModel)ekran.Sayfa.BindingContext).BitirCommand.ExecuteAsync(null));
        Assert.Equal("Giriş vuruşu yok — önce giriş yapın.", SonToast);

        _kullanici.Cevaplar.Enqueue("evet");
        await ekran.Dokun("Vardiya Başlat");
        Assert.StartsWith("Giriş kaydedildi: ", SonToast);
        Assert.Contains("<Vardiya Bitir>", ekran.Yaz());
        Assert.False(planli.ContainsKey(9101));
        // 17.25 hours is 17:15. The exit reminder is checked only before then, since a target
        // already past is not kept scheduled.
        if (DateTime.Now < DateTime.Today.AddHours(17.25))
            Assert.Equal(DateTime.Today.AddHours(17.25), planli[9102].Schedule.NotifyTime);

        _kullanici.Cevaplar.Enqueue("evet");
        await ekran.Dokun("Vardiya Bitir");
        Assert.StartsWith("Çıkış kaydedildi: ", SonToast);
        // After clock-out the screen marks the day as done and shows a summary with a day count
        // and today's date as dd.MM. The exit reminder is gone.
        Assert.Matches($"Bugünkü vardiya tamamlandı[\\s\\S]*: \\d+ gün · [\\s\\S]*{DateTime.Today:dd.MM}", ekran.Yaz());
        Assert.False(planli.ContainsKey(9102));
    }
}
