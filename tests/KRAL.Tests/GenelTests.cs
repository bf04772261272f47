using System.Net;
using System.Text;
using CommunityToolkit.Maui.Alerts;
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Genel.ViewModels;
using CYRIVIA.Mobile.Genel.Views;
using CYRIVIA.Mobile.Genel.Views.Destek;
using CYRIVIA.Mobile.Services.Api;
using KRAL.Telefon;
using Plugin.LocalNotification;

namespace KRAL.Tests;

/// <summary>Jobs 1–7 (Genel) on the phone stand-in, against the server stand-in.</summary>
[Collection("Sunucu")]
public class GenelTests(SunucuFixture sunucu)
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so queued answers and recorded
    /// dialogs never carry over from one test to the next.
    /// </summary>
    private readonly SiraliKullanici _kullanici = new();

    /// <summary>
    /// A unique file per call keeps stored state, such as session tokens, from leaking between app
    /// starts.
    /// </summary>
    private static string YeniDepo() => Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json");

    /// <summary>
    /// Passing an existing depo reopens the same phone with whatever the previous run saved there.
    /// </summary>
    private Task<Ekran> Ac(string? depo = null) => Ekran.Baslat(depo ?? YeniDepo(), sunucu.Adres, _kullanici);

    /// <summary>
    /// Fields are found by their on-screen labels. Returning ekran lets a call chain straight from
    /// Ac and on into Yaz.
    /// </summary>
    private static async Task<Ekran> Giris(Ekran ekran, string ad, string sifre)
    {
        await ekran.Yaz("Kullanıcı adı", ad);
        await ekran.Yaz("Şifre", sifre);
        await ekran.Dokun("Giriş Yap");
        return ekran;
    }

    /// <summary>
    /// The answer is queued before the tap because the tap raises the logout confirmation. "evet"
    /// logs out, while the dashboard test shows that "Vazgeç" keeps the session.
    /// </summary>
    private async Task Cikis(Ekran ekran, string cevap = "evet")
    {
        _kullanici.Cevaplar.Enqueue(cevap);
        await ekran.Dokun("Çıkış");
    }

    [Fact]
    public async Task Giris_BosAlanlarReddedilir_YanlisSifreHataVerir_SunucuSecilir()
    {
        var ekran = await Ac();
        // With both fields empty the app shows its own validation sentence. The wrong password
        // that follows goes to the server and comes back as the credentials error.
        await ekran.Dokun("Giriş Yap");
        Assert.Contains("Kullanıcı adı ve şifre gerekli!", ekran.Yaz());
        await Giris(ekran, "ali", "yanlis");
        Assert.Contains("Kullanıcı adı veya şifre hatalı.", ekran.Yaz());

        // The picker button's label shows the current server choice. After checking that Yerel Ağ
        // was taken, the test chooses Uzak Sunucu again before the real login.
        await ekran.Dokun("Sunucu: Uzak Sunucu");
        await ekran.Dokun("Yerel Ağ");
        Assert.Contains("<Sunucu: Yerel Ağ>", ekran.Yaz());
        await ekran.Dokun("Uzak Sunucu");

        await Giris(ekran, "ali", "ali123");
        Assert.IsType<GenelPanoPage>(ekran.Sayfa);
    }

    /// <summary>
    /// Answers every request with the given status and a JSON body carrying an error text. Code 0
    /// instead throws HttpRequestException, which the login is expected to report as no connection.
    /// </summary>
    private sealed class SabitYanit(int kod) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage istek, CancellationToken ct) => kod == 0
            ? throw new HttpRequestException("yok")
            : Task.FromResult(new HttpResponseMessage((HttpStatusCode)kod)
            { Content = new StringContent("{\"error\":\"Sunucunun cümlesi\"}", Encoding.UTF8, "application/json") });
    }

    [Fact]
    public async Task Giris_DurumKodlari_KendiCumlesiYaDaSunucununki()
    {
        // Only Essentials is installed here, on a fresh store. The view model is built directly,
        // without the app or the server fixture.
        Essentials.Kur(YeniDepo());
        // 401, 409 and 429 expect the app's own sentences, while 423 and 500 expect the server's
        // error text from the body, and 0 expects the connection message.
        foreach (var (kod, beklenen) in new[]
        {
            (0, "Sunucuya ulaşılamıyor. Wi-Fi / mobil veri bağlantınızı kontrol edin."),
            (401, "Kullanıcı adı veya şifre hatalı."),
            (409, "Hesabınızın şifresi güvenli biçimde saklanmıyor. Yöneticinizden şifre sıfırlaması isteyin."),
            (423, "Sunucunun cümlesi"),
            (429, "Sunucu şu an yoğun. Bir dakika sonra tekrar deneyin."),
            (500, "Sunucunun cümlesi"),
        })
        {
            var api = new CyriviaApiClient(new HttpClient(new SabitYanit(kod)));
            var vm = new GenelLoginViewModel(api, new ApiOturumu(api)) { Username = "ali", Password = "x" };
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.Equal(beklenen, vm.ErrorMessage);
        }
    }

    [Fact]
    public async Task OturumGeriYukleme_IkinciAcilistaPanoAcilir_SunucuReddederseGirisSayfasi()
    {
        // The first app logs in on depo. The copy is taken while the store still holds that
        // session's tokens, before the logout below.
        var depo = YeniDepo();
        await Giris(await Ac(depo), "ali", "ali123");
        var kopya = YeniDepo();
        File.Copy(depo, kopya);

        // Reopening on the same store is expected to restore the session without a login.
        var ekran = await Ac(depo);
        Assert.IsType<GenelPanoPage>(ekran.Sayfa);
        Assert.Contains("Ali Yılmaz", ekran.Yaz());
        // restored, but ali has no field sales access
        Assert.Equal(ApiOturumDurumu.YetkiYok, KRAL.Telefon.Telefon.Uygulama!.Services.GetRequiredService<ApiOturumu>().Durum);

        // After the logout, reopening depo lands on the login page. The copy still carries the old
        // tokens, which the server now rejects, so it also lands there, with the expiry sentence.
        await Cikis(ekran);
        Assert.IsType<GenelLoginPage>((await Ac(depo)).Sayfa);
        // the copy keeps the tokens the server dropped at logout
        var reddedilen = await Ac(kopya);
        Assert.IsType<GenelLoginPage>(reddedilen.Sayfa);
        Assert.Contains("Satış oturumunuzun süresi doldu. Devam etmek için parolanızı girin.", reddedilen.Yaz());
    }

    [Fact]
    public async Task SifreDegistirme_IlkGiristeZorunlu_KontrollerVeGercekDegisim()
    {
        // Logging in as yeni is expected to land on SifreDegistirPage rather than the dashboard.
        var ekran = await Giris(await Ac(), "yeni", "123456");
        Assert.IsType<SifreDegistirPage>(ekran.Sayfa);
        async Task Doldur(string eski, string yeni, string tekrar)
        {
            await ekran.Yaz("Mevcut şifre", eski);
            await ekran.Yaz("Yeni şifre", yeni);
            await ekran.Yaz("Yeni şifre (tekrar)", tekrar);
            await ekran.Dokun("Şifreyi Değiştir");
        }
        // Each row fails exactly one check and leaves the page where it is. Doldur refills all
        // three fields on every row, so earlier values never linger.
        foreach (var (eski, yeni, tekrar, hata) in new[]
        {
            ("", "yeni1234", "yeni1234", "Mevcut şifrenizi girin"),
            ("123456", "12345", "12345", "Yeni şifre en az 6 karakter olmalı."),
            ("123456", "yeni1234", "yeni9999", "Yeni şifreler birbirini tutmuyor."),
            ("123456", "123456", "123456", "Yeni şifre eskisiyle aynı olamaz."),
            ("654321", "yeni1234", "yeni1234", "Mevcut şifre hatalı."),
        })
        {
            await Doldur(eski, yeni, tekrar);
            Assert.Contains(hata, ekran.Yaz());
        }
        // The back key does not leave this page while the change is pending.
        await ekran.Geri();
        Assert.IsType<SifreDegistirPage>(ekran.Sayfa);

        await Doldur("123456", "yeni1234", "yeni1234");
        Assert.IsType<GenelPanoPage>(ekran.Sayfa);
        Assert.Contains("Şifreniz değiştirildi — iyi çalışmalar!", Toast.Gosterilenler);
        // A fresh app logging in with the new password confirms that the server stored it.
        Assert.IsType<GenelPanoPage>((await Giris(await Ac(), "yeni", "yeni1234")).Sayfa);
    }

    [Fact]
    public async Task BaslangicModulu_AyarlardanSecilir_GiristeAcilir()
    {
        // Tapping Destek on the settings page picks the start module, and a toast confirms it.
        // After a logout, the same user's next login opens DestekPanelPage instead of the
        // dashboard.
        var ekran = await Giris(await Ac(), "ali", "ali123");
        await ekran.Dokun("Ayarlar");
        await ekran.Dokun("Destek");
        Assert.Contains("Girişte 'Destek' açılacak.", Toast.Gosterilenler);
        await ekran.Geri();
        await Cikis(ekran);

        await Giris(ekran, "ali", "ali123");
        Assert.IsType<DestekPanelPage>(ekran.Sayfa);
    }

    [Fact]
    public async Task Pano_KarsilamaRozetYetkiyeGoreDugmeler_GezintiCikis()
    {
        // LocalNotificationCenter.Current is shared by all tests, so an older cancellation of 9101
        // is cleared before it could make the check below pass.
        LocalNotificationCenter.Current.IptalEdilenler.Clear();
        var ekran = await Giris(await Ac(), "ali", "ali123");
        // The dashboard text lists the full name and role on consecutive lines, then one <label>
        // entry per button. Ali gets Talepler and PDKS but not Onaylar.
        var pano = ekran.Yaz();
        Assert.Contains("Ali Yılmaz\nPersonel\n", pano);
        Assert.Contains("<Talepler>", pano);
        Assert.Contains("<PDKS>", pano);
        Assert.DoesNotContain("<Onaylar>", pano);
        // the PDKS reminders were worked out from the server's shift (scheduled or, past their time, cancelled)
        // (the dashboard starts this without waiting for it, so allow it a moment)
        for (var i = 0; i < 50 && !LocalNotificationCenter.Current.Planlananlar.ContainsKey(9101) && !LocalNotificationCenter.Current.IptalEdilenler.Contains(9101); i++)
            await Task.Delay(100);
        // The loop above waits at most 50 × 100 ms, about five seconds, so this fails only if
        // neither outcome appeared in that time.
        Assert.True(LocalNotificationCenter.Current.Planlananlar.ContainsKey(9101) || LocalNotificationCenter.Current.IptalEdilenler.Contains(9101));

        await ekran.Dokun("Destek");
        Assert.IsType<DestekPanelPage>(ekran.Sayfa);
        await ekran.Geri();

        // Answering Vazgeç keeps the dashboard. The next Çıkış, answered evet, logs out, and the
        // confirmation text is then looked up among the dialogs the user was shown.
        await Cikis(ekran, "Vazgeç");
        Assert.IsType<GenelPanoPage>(ekran.Sayfa);
        await Cikis(ekran);
        Assert.IsType<GenelLoginPage>(ekran.Sayfa);
        Assert.Contains(_kullanici.Gosterilenler, d => d.Contains("Oturum kapatılsın mı?"));

        // The same ekran is reused for other users. Mehmet gets neither Talepler nor PDKS, while
        // admin gets all three in the order Talepler, Onaylar, PDKS. Admin's API session is Acik,
        // unlike Ali's YetkiYok.
        var mehmet = (await Giris(ekran, "mehmet", "mehmet123")).Yaz();
        Assert.Contains("Mehmet Kaya\nDestek Ekibi\n", mehmet);
        Assert.DoesNotContain("<Talepler>", mehmet);
        Assert.DoesNotContain("<PDKS>", mehmet);
        await Cikis(ekran);
        Assert.Matches("Sistem Yöneticisi\nYönetici\n[\\s\\S]*<Talepler>[\\s\\S]*<Onaylar>[\\s\\S]*<PDKS>", (await Giris(ekran, "admin", "admin123")).Yaz());
        Assert.Equal(ApiOturumDurumu.Acik, KRAL.Telefon.Telefon.Uygulama!.Services.GetRequiredService<ApiOturumu>().Durum);
    }

    [Fact]
    public async Task PdksHatirlatici_GirisVeCikisHatirlatmasi_GeceVardiyasiErtesiGun()
    {
        var merkez = LocalNotificationCenter.Current;
        var servis = new PdksHatirlaticiServisi();
        // baslangic is an offset from midnight one hour ahead of now, so at 09:20 it is 10:20. The
        // entry reminder 9101 is then due 15 minutes later, at 10:35, and with no clock-in there
        // is no exit reminder 9102.
        var baslangic = DateTime.Now.AddHours(1) - DateTime.Today;
        await servis.PlanlaAsync(baslangic, baslangic + TimeSpan.FromHours(8), null, false);
        Assert.Equal(DateTime.Today + baslangic + TimeSpan.FromMinutes(15), merkez.Planlananlar[9101].Schedule.NotifyTime);
        Assert.False(merkez.Planlananlar.ContainsKey(9102));

        // clocked in for a 22:00–06:00 shift: the exit reminder is the next morning, the entry one is gone
        var giris = DateTime.Today.AddHours(22);
        // The end, 06:00, is earlier than the 22:00 start, so the exit reminder is due at 06:15 on
        // the following day, 15 minutes after the end.
        await servis.PlanlaAsync(TimeSpan.FromHours(22), TimeSpan.FromHours(6), giris, false);
        Assert.False(merkez.Planlananlar.ContainsKey(9101));
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(6).AddMinutes(15), merkez.Planlananlar[9102].Schedule.NotifyTime);

        // The same call with the last argument true removes 9102 as well.
        await servis.PlanlaAsync(TimeSpan.FromHours(22), TimeSpan.FromHours(6), giris, true);
        Assert.False(merkez.Planlananlar.ContainsKey(9102));

        // not clocked in, the entry target already past: cancelled, not shown
        await servis.PlanlaAsync(DateTime.Now.AddHours(-1) - DateTime.Today, null, null, false);
        Assert.False(merkez.Planlananlar.ContainsKey(9101));
    }

    [Fact]
    public async Task Ayarlar_TemaDongusuPanoyaYansir_MagazaBaglantisi()
    {
        var ekran = await Giris(await Ac(), "ali", "ali123");
        await ekran.Dokun("Ayarlar");
        // Each tap on the theme button, found by its current label, moves Sistem → Açık → Koyu →
        // Sistem. Every row checks the new icon and name together with
        // Application.Current.UserAppTheme.
        foreach (var (dokun, gorunen, tema) in new[]
        {
            ("Sistem", "☀ · Açık", AppTheme.Light), ("Açık", "🌙 · Koyu", AppTheme.Dark), ("Koyu", "⚙ · Sistem", AppTheme.Unspecified),
        })
        {
            await ekran.Dokun(dokun);
            Assert.Contains(gorunen, ekran.Yaz());
            Assert.Equal(tema, Application.Current!.UserAppTheme);
        }
        await ekran.Dokun("Mağazayı Aç");
        // The store link is checked through the Launcher record, by the last URI opened.
        Assert.Equal("https://play.google.com/store/apps/details?id=com.kral.genel", Essentials.Acici.Acilanlar.Last().ToString());

        // the dashboard's icon follows the theme chosen here
        await ekran.Dokun("Sistem");
        await ekran.Geri();
        // The cycle above ended on Sistem, so one more tap sets Açık, and the dashboard shows the
        // ☀ icon.
        Assert.Contains("<☀>", ekran.Yaz());
    }

    [Fact]
    public async Task Yakinda_BordroBasligiyla()
    {
        // Bordro is expected to open YakindaPage titled with the tapped section's name, and its
        // own ‹ Geri button returns to the dashboard.
        var ekran = await Giris(await Ac(), "ali", "ali123");
        await ekran.Dokun("Bordro");
        Assert.IsType<YakindaPage>(ekran.Sayfa);
        Assert.Contains("Bordro\nBu bölüm yakında kullanıma sunulacak.", ekran.Yaz());
        await ekran.Dokun("‹ Geri");
        Assert.IsType<GenelPanoPage>(ekran.Sayfa);
    }
}
