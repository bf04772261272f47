using CommunityToolkit.Maui.Alerts;
using CYRIVIA.Mobile.Genel.ViewModels;
using CYRIVIA.Mobile.Genel.ViewModels.Destek;
using CYRIVIA.Mobile.Services.Api;
using KRAL.Telefon;
using Microsoft.Maui.Controls.Internals;
using Plugin.LocalNotification;

namespace KRAL.Tests;

[Collection("Sunucu")]
public class OnayPdksDestekTests(SunucuFixture sunucu)
{
    /// <summary>The user's answers: yes to every alert, <see cref="Soru"/> to every prompt.</summary>
    private sealed class Cevaplar : IKullanici
    {
        public string? Soru;
        public Task<bool> UyariAsync(AlertArguments a) => Task.FromResult(true);
        public Task<string?> SecimAsync(ActionSheetArguments a) => Task.FromResult<string?>(null);
        public Task<string?> SoruAsync(PromptArguments a) => Task.FromResult(Soru);
    }

    private readonly Cevaplar _kullanici = new();

    /// <summary>A fresh phone, logged in through the login screen; returns the dashboard's view model.</summary>
    private async Task<GenelPanoViewModel> Giris(string ad, string parola)
    {
        KRAL.Telefon.Telefon.Baslat(Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json"), sunucu.Adres);
        KRAL.Telefon.Telefon.Kullanici = _kullanici;
        var F = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
        var pen = KRAL.Telefon.Telefon.Pencere!;
        var yon = typeof(Window).GetProperty("AlertManager", F)!.GetValue(pen)!;
        yon.GetType().GetMethod("Subscribe")!.Invoke(yon, null);
        typeof(VisualElement).GetProperty("IsPlatformEnabled", F)!.SetValue(pen.Page, true);
        var giris = (GenelLoginViewModel)Sayfa().BindingContext;
        (giris.Username, giris.Password) = (ad, parola);
        await giris.LoginCommand.ExecuteAsync(null);
        var pano = Sayfa();
        ((IPageController)pano).SendAppearing();
        return (GenelPanoViewModel)pano.BindingContext;
    }

    private static Page Sayfa() => Shell.Current.CurrentPage
        ?? ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    /// <summary>Shows the page now on top (OnAppearing loads it) and waits until the load is over.</summary>
    private static async Task<T> Goster<T>(Func<T, bool> yukleniyor)
    {
        var sayfa = Shell.Current.CurrentPage;
        ((IPageController)sayfa).SendAppearing();
        var vm = (T)sayfa.BindingContext;
        for (int i = 0; i < 100 && yukleniyor(vm); i++) await Task.Delay(50);
        return vm;
    }

    private static string SonToast => Toast.Gosterilenler[^1];

    [Fact]
    public async Task Destek_Olustur_Taleplerim_HavuzdaUstlenCoz_SahibiKapatir()
    {
        string baslik = "Yazıcı yok " + Guid.NewGuid().ToString("N")[..6];
        var pano = await Giris("ali", "ali123");
        await pano.NavigateToDestekCommand.ExecuteAsync(null);
        var panel = await Goster<DestekPanelViewModel>(_ => false);
        Assert.False(panel.HavuzGorunur);

        await panel.DestekOlusturCommand.ExecuteAsync(null);
        var olustur = await Goster<DestekOlusturViewModel>(_ => false);
        await olustur.KaydetCommand.ExecuteAsync(null);
        Assert.Equal("Başlık gerekli — sorunu bir cümleyle özetleyin.", olustur.HataMetni);
        var teknik = Shell.Current.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Teknik");
        teknik.Command.Execute(teknik.CommandParameter);
        olustur.Baslik = baslik;
        await olustur.KaydetCommand.ExecuteAsync(null);
        Assert.StartsWith("Talebiniz alındı: DST-", SonToast);

        await panel.TaleplerimCommand.ExecuteAsync(null);
        var benim = await Goster<DestekTaleplerimViewModel>(v => v.IsBusy);
        var satir = benim.Talepler.Single(t => t.Ozet.Baslik == baslik);
        Assert.Equal((2, "Bekliyor"), (satir.Ozet.Tip, satir.Ozet.DurumMetni));

        pano = await Giris("mehmet", "mehmet123");
        await pano.NavigateToDestekCommand.ExecuteAsync(null);
        panel = await Goster<DestekPanelViewModel>(_ => false);
        await panel.HavuzCommand.ExecuteAsync(null);
        var havuz = await Goster<DestekHavuzViewModel>(v => v.IsBusy);
        await havuz.UstlenCommand.ExecuteAsync(havuz.Bekleyenler.Single(t => t.Ozet.Baslik == baslik));
        _kullanici.Soru = "Kağıt değişti";
        await havuz.CozCommand.ExecuteAsync(havuz.Ustlendiklerim.Single(t => t.Ozet.Baslik == baslik));
        Assert.Equal("Talep çözüldü olarak işaretlendi — sahibine bildirildi.", SonToast);
        Assert.DoesNotContain(havuz.Ustlendiklerim, t => t.Ozet.Baslik == baslik);

        await Giris("ali", "ali123");
        await Shell.Current.GoToAsync("destektaleplerim");
        benim = await Goster<DestekTaleplerimViewModel>(v => v.IsBusy);
        satir = benim.Talepler.Single(t => t.Ozet.Baslik == baslik);
        Assert.Equal(("Mehmet Kaya", "Kağıt değişti", true), (satir.Ozet.AtananAd, satir.Ozet.CozumNotu, satir.KapatGorunur));
        await benim.KapatCommand.ExecuteAsync(satir);
        Assert.Equal(4, benim.Talepler.Single(t => t.Ozet.Baslik == baslik).Ozet.Durum);
    }

    [Fact]
    public async Task OnayMerkezi_Onayla_GerekcesizRedReddedilir_GerekceyleReddet_YetkisizeKapali()
    {
        var pano = await Giris("ali", "ali123");
        Assert.False(pano.CanOnaylar);
        var operasyon = KRAL.Telefon.Telefon.Uygulama!.Services.GetRequiredService<OperasyonApiServisi>();
        var api = KRAL.Telefon.Telefon.Uygulama.Services.GetRequiredService<CyriviaApiClient>();
        var no = new List<string>();
        for (int i = 0; i < 2; i++)
        {
            var t = (await operasyon.TalepOlusturAsync(new TalepOlusturGovde
            {
                Oncelik = 3, Amac = "Onay testi",
                Satirlar = [new TalepSatirM { Ad = "Koli bandı", BirimKodu = "ADET", Miktar = 5 }],
            }, api.YeniIslemAnahtari())).Veri!;
            Assert.True((await operasyon.TalepGonderAsync(t.Id)).BasariliMi);
            no.Add(t.TalepNo);
        }
        await Shell.Current.GoToAsync("onaymerkezi");
        var reddedilen = await Goster<OnayMerkeziViewModel>(v => v.IsBusy);
        Assert.Equal("Bu işlem için yetkiniz yok.", reddedilen.DurumMetni);

        pano = await Giris("ayse", "ayse123");
        await pano.NavigateToOnaylarCommand.ExecuteAsync(null);
        var onay = await Goster<OnayMerkeziViewModel>(v => v.IsBusy);
        OnaySatiri Satir(string n) => onay.Bekleyenler.Single(s => s.Ozet.TalepNo == n);
        Assert.Equal(("Ali Yılmaz", "#C62828", true), (Satir(no[0]).Ozet.TalepEden, Satir(no[0]).OncelikRenk, Satir(no[0]).AmacGorunur));

        await onay.OnaylaCommand.ExecuteAsync(Satir(no[0]));
        Assert.Equal(no[0] + " onaylandı — talep sahibine bildirildi.", SonToast);

        _kullanici.Soru = "  ";
        await onay.ReddetCommand.ExecuteAsync(Satir(no[1]));
        Assert.Equal("Red gerekçesi zorunludur.", SonToast);
        _kullanici.Soru = "Bütçe dışı";
        await onay.ReddetCommand.ExecuteAsync(Satir(no[1]));
        Assert.Equal(no[1] + " reddedildi — gerekçe talep sahibine iletildi.", SonToast);
        Assert.DoesNotContain(onay.Bekleyenler, s => no.Contains(s.Ozet.TalepNo));
    }

    [Fact]
    public async Task Pdks_Bugun_CikisGirissizReddedilir_GirisCikis_AylikOzet_Hatirlatmalar()
    {
        var merkez = LocalNotificationCenter.Current;
        var pano = await Giris("ali", "ali123");
        await pano.NavigateToPdksCommand.ExecuteAsync(null);
        var pdks = await Goster<PdksViewModel>(v => v.Mesgul);
        Assert.Equal(("Gündüz", "—", true), (pdks.VardiyaAdi, pdks.GirisMetni, pdks.BaslatGorunur));

        await pdks.BitirCommand.ExecuteAsync(null);
        Assert.Equal("Giriş vuruşu yok — önce giriş yapın.", SonToast);

        await pdks.BaslatCommand.ExecuteAsync(null);
        Assert.StartsWith("Giriş kaydedildi: ", SonToast);
        Assert.Equal((false, true), (pdks.BaslatGorunur, pdks.BitirGorunur));
        Assert.False(merkez.Planlananlar.ContainsKey(9101));
        if (DateTime.Now < DateTime.Today.AddHours(17).AddMinutes(15))
            Assert.Equal(DateTime.Today.AddHours(17).AddMinutes(15), merkez.Planlananlar[9102].Schedule.NotifyTime);

        await pdks.BitirCommand.ExecuteAsync(null);
        Assert.StartsWith("Çıkış kaydedildi: ", SonToast);
        Assert.True(pdks.TamamlandiGorunur);
        Assert.NotEqual("—", pdks.CikisMetni);
        Assert.False(merkez.Planlananlar.ContainsKey(9102));
        Assert.Contains(pdks.Gunler, g => g.Tarih == DateTime.Today && g.CikisZamani != null);
        Assert.Matches(@": \d+ gün · ", pdks.OzetMetni);
    }
}
