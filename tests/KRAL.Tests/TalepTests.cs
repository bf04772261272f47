using System.Reflection;
using System.Text.RegularExpressions;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;
using KRAL.Telefon;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace KRAL.Tests;

/// <summary>Talepler (JOBS 9–13) through the app's screens, against the server stand-in.</summary>
[Collection("Sunucu")]
public class TalepTests(SunucuFixture sunucu)
{
    /// <summary>
    /// Answers to prompts are queued here before the tap that asks them, and are used in the order
    /// they were enqueued, as the rating test does with stars and then a note.
    /// </summary>
    private readonly SiraliKullanici _kullanici = new();

    private async Task<Ekran> Giris(string ad = "ali", string parola = "ali123")
    {
        // A new temp file name per call, from a fresh Guid, keeps two logins from sharing stored
        // app state. This holds even within one test, as when the first test logs in twice.
        var ekran = await Ekran.Baslat(Path.Combine(Path.GetTempPath(), $"kral-test-{Guid.NewGuid():N}.json"), sunucu.Adres, _kullanici);
        await ekran.Yaz("Kullanıcı adı", ad);
        await ekran.Yaz("Şifre", parola);
        await ekran.Dokun("Giriş Yap");
        return ekran;
    }

    /// <summary>
    /// Routing uses Shell.Current, so a screen must already be started by Giris; the navigation
    /// task is handed to Bekle so the test goes on only once it has ended.
    /// </summary>
    private static Task Git(Ekran ekran, string rota) => ekran.Bekle(Shell.Current!.GoToAsync(rota));

    /// <summary>A debounced search answers after the driver has settled: wait for what it brings.</summary>
    private static async Task Gorunene(Ekran ekran, string metin)
    {
        // Polls at most 100 times, 50 ms apart (about 5 s), and then gives up quietly; a missing
        // text is caught by the test's own assertion afterwards.
        for (var i = 0; i < 100 && !ekran.Yaz().Contains(metin); i++) await Task.Delay(50);
        await ekran.Bekle();
    }

    /// <summary>
    /// Direct API calls go through the running app's registered service rather than a separate
    /// client, so they check what the screens actually sent.
    /// </summary>
    private static OperasyonApiServisi Api => Telefon.Telefon.Uygulama!.Services.GetRequiredService<OperasyonApiServisi>();

    /// <summary>A draft of one free line, made through the app's service (for the tests that start from a draft).</summary>
    private static async Task<TalepOlusturSonuc> Taslak(string ad) => (await Api.TalepOlusturAsync(new TalepOlusturGovde
    {
        Oncelik = 1,
        Satirlar = [new TalepSatirM { Ad = ad, UnitId = 1, Miktar = 2 }],
    }, Api.Api.YeniIslemAnahtari())).Veri!;

    [Fact]
    public async Task Panel_KimGirdiGorunur_OnaylarYalnizOnayYetkisiyle()
    {
        var ekran = await Giris();
        await ekran.Dokun("Talepler");
        var metin = ekran.Yaz();
        Assert.Contains("Ali Yılmaz · Personel", metin);
        Assert.DoesNotContain("<Onaylar>", metin);
        await ekran.Dokun("Taleplerim");
        Assert.Contains("TaleplerimPage", ekran.Yaz());

        // The second login starts a new screen for a user whose panel shows the approvals entry,
        // unlike the first user's.
        ekran = await Giris("ayse", "ayse123");
        await Git(ekran, "taleppanel");
        Assert.Contains("Ayşe Demir", ekran.Yaz());
        Assert.Contains("<Onaylar>", ekran.Yaz());
    }

    [Fact]
    public async Task TalepOlustur_UrunSerbestVeLinkSatiriyla_TaslakKaydedilir()
    {
        var ekran = await Giris();
        await Git(ekran, "taleppanel");
        await ekran.Dokun("Talep Oluştur");
        await ekran.Yaz("Ürün ara", "toner");
        await Gorunene(ekran, "Toner HP 85A");
        await ekran.Dokun("Toner HP 85A");
        await ekran.Yaz("Ürün ara", "8690000000059"); // barkod
        await Gorunene(ekran, "Koli Bandı");
        await ekran.Dokun("Koli Bandı");
        await ekran.Yaz("Serbest ad", "10mm somun");
        await ekran.Sec("Birim", "KG · Kilogram");
        await ekran.Dokun("EKLE");
        // A throwaway local web server serves a product page, so the link import reads its
        // og:title, og:image and price. The &amp; in the title must come out as & on screen and on
        // the server.
        await using var magaza = WebApplication.Create(["--urls", "http://127.0.0.1:0"]);
        magaza.MapGet("/urun", () => Results.Content("<title>Mağaza</title><meta property=\"og:title\" content=\"Mouse Pad &amp; Bilek\">"
            + "<meta property=\"og:image\" content=\"http://127.0.0.1/mp.jpg\"><meta property=\"product:price:amount\" content=\"249.90\">", "text/html"));
        await magaza.StartAsync();
        var link = magaza.Urls.First() + "/urun";
        // The link import takes its URL from the clipboard, so the link is placed there before the
        // button is tapped.
        await Essentials.Pano.SetTextAsync(link);
        await ekran.Dokun("LİNKTEN EKLE");
        await ekran.Dokun("✕"); // ilk satır (toner) çıkar
        // The price is formatted with the current culture's N2, so the pattern matches whichever
        // decimal separator the culture uses.
        Assert.Matches($"Mouse Pad & Bilek\\s+.* · ~{249.90m:N2} ₺ · 🔗", ekran.Yaz());
        await ekran.Sec("Öncelik", "Yüksek");
        await ekran.Yaz("Amaç", "Depo ihtiyacı");
        var vm = (TalepOlusturViewModel)ekran.Sayfa.BindingContext;
        await ekran.Dokun("KAYDET (TASLAK)");

        Assert.Equal("Taslak kaydedildi.", vm.DurumMesaji);
        Assert.Contains("TalepPanelPage", ekran.Yaz());
        var ozet = (await Api.TaleplerimAsync(0, 1)).Veri![0];
        var t = (await Api.TalepDetayAsync(ozet.Id)).Veri!;
        // Saved as a draft (0), and the "Yüksek" priority picked earlier arrives as 2.
        Assert.Equal((0, 2, "Depo ihtiyacı"), (t.Durum, t.Oncelik, t.Amac));
        // With the toner line removed, three lines remain in the order they were added. The
        // barcode search yields the full catalogue name and product id 5, while the free and link
        // lines carry no product id.
        Assert.Equal(new[] { "Koli Bandı 45 mm", "10mm somun", "Mouse Pad & Bilek" }, t.Satirlar.Select(s => s.Ad));
        Assert.Equal(new int?[] { 5, null, null }, t.Satirlar.Select(s => s.ProductId));
        Assert.Equal("KG", t.Satirlar[1].BirimKodu);
        Assert.Equal((link, "http://127.0.0.1/mp.jpg"), (t.Satirlar[2].ProductUrl, t.Satirlar[2].GorselUrl));
    }

    [Fact]
    public async Task SatirDetayi_SatiriAlir_MiktarBirimTedarikciVeIrtibatSecilir()
    {
        var ekran = await Giris();
        await Git(ekran, "talepolustur");
        await ekran.Yaz("Ürün ara", "A4");
        await Gorunene(ekran, "A4 Fotokopi");
        await ekran.Dokun("A4 Fotokopi");
        // The line is captured before its detail page opens, to prove below that the detail page
        // edits this very object.
        var satir = ((TalepOlusturViewModel)ekran.Sayfa.BindingContext).Satirlar[0];
        await ekran.Dokun("A4 Fotokopi");

        var vm = (TalepSatirViewModel)ekran.Sayfa.BindingContext;
        // Same reference, not a copy: edits made on the detail page reach the creation page
        // without being written back.
        Assert.Same(satir, vm.Satir);
        Assert.Equal("PAKET", vm.SeciliBirim?.Kod);
        await Gorunene(ekran, "Bilişim Market · 30 PAKET"); // geçmiş kartı, 300 ms sonra yüklenir
        Assert.Contains("Bilişim Market · 30 PAKET", ekran.Yaz());
        // The comma decimal is read as 12.5, as the assertion after Tamam shows.
        await ekran.Yaz("Miktar", "12,5");
        await ekran.Sec("Birim", "KOLI · Koli");
        await ekran.Yaz("Tedarikçi ara", "ofis");
        await Gorunene(ekran, "<Ofis Dünyası Ltd.>");
        await ekran.Dokun("Ofis Dünyası Ltd.");
        await ekran.Sec("İrtibat", "Murat Er");
        await ekran.Dokun("Aday Ekle");
        await ekran.Dokun("Serbest firma");
        await ekran.Yaz("Firma adı", "Kırtasiye Pazarı");
        await ekran.Dokun("Aday Ekle");
        await ekran.Dokun("Tamam");

        Assert.Equal((12.5m, 2, "KOLI"), (satir.Miktar, satir.UnitId, satir.BirimKodu));
        // The catalogue supplier keeps supplier 1, contact 12 and the preferred flag. The free
        // company has no ids and is not preferred.
        Assert.Equal(new (int?, int?, string?, bool)[] { (1, 12, "Murat Er", true), (null, null, null, false) },
            satir.Adaylar.Select(a => (a.SupplierId, a.SupplierContactId, a.ContactName, a.IsPreferred)));
        // The row summary shows the preferred supplier with a star and "+1" for the second
        // candidate.
        Assert.Contains("KOLI · ★ Ofis Dünyası Ltd. +1 · 12,5 KOLI", ekran.Yaz());
        await ekran.Dokun("A4 Fotokopi"); // reopened, the line keeps its quantity and unit
        Assert.Contains("Miktar: [12,5]", ekran.Yaz());
        Assert.Equal("KOLI", ((TalepSatirViewModel)ekran.Sayfa.BindingContext).SeciliBirim?.Kod);
    }

    [Fact]
    public async Task Taleplerim_TaslakDuzenlenipGonderilir_BaskaTaslakSilinir()
    {
        var ekran = await Giris();
        var duzenlenecek = await Taslak("Projeksiyon lambası");
        var silinecek = await Taslak("Eski taslak");
        // The fixture's log is shared by every test in the collection, so counts are compared
        // against a baseline taken here, never as absolute numbers.
        int Listelemeler() => sunucu.Istekler.Count(p => p.EndsWith("requisitions/mine"));
        var listelemeler = Listelemeler();
        await Git(ekran, "taleplerim");
        Assert.Equal(listelemeler + 1, Listelemeler()); // one request a load

        await ekran.Dokun(silinecek.TalepNo);
        Assert.Contains("Eski taslak", ekran.Yaz());
        await ekran.Geri();
        _kullanici.Cevaplar.Enqueue("evet");
        await ekran.Dokun("Sil"); // the newest first: the draft to delete
        Assert.DoesNotContain(silinecek.TalepNo, ekran.Yaz());
        // A 404 from the server confirms the delete happened there, not only on screen.
        Assert.Equal(404, (await Api.TalepDetayAsync(silinecek.Id)).DurumKodu);
        Assert.Equal(listelemeler + 3, Listelemeler()); // back on the list, then after the delete
        // A pull-to-refresh costs exactly one more list request, and the refreshing marker must be
        // gone once it ends.
        await ekran.Cek();
        Assert.Equal(listelemeler + 4, Listelemeler());
        Assert.DoesNotContain("(yenileniyor…)", ekran.Yaz());

        await ekran.Dokun("Düzenle");
        Assert.Contains("Taslak · " + duzenlenecek.TalepNo, ekran.Yaz());
        await ekran.Yaz("Serbest ad", "Yedek kablo");
        await ekran.Dokun("EKLE");
        // Submitting sends the edited draft, so the server holds both the old line and the one
        // added here.
        await ekran.Dokun("ONAYA GÖNDER");

        Assert.Contains(duzenlenecek.TalepNo + " · Onay Bekliyor", ekran.Yaz());
        var t = (await Api.TalepDetayAsync(duzenlenecek.Id)).Veri!;
        Assert.Equal(["Projeksiyon lambası", "Yedek kablo"], t.Satirlar.Select(s => s.Ad));
    }

    [Fact]
    public async Task TalepDetayi_TeklifPuanlanir_TaslakOnayaGonderilir()
    {
        var ekran = await Giris();
        await Git(ekran, "talepdetay?id=1"); // seeded: approved, two quotations
        Assert.Contains("A4 Fotokopi Kağıdı 80 gr", ekran.Yaz());
        // The rating prompt consumes both answers: first the stars, then the note.
        _kullanici.Cevaplar.Enqueue("★★★");
        _kullanici.Cevaplar.Enqueue("Geç teslim");
        await ekran.Dokun("☆☆☆☆☆");
        Assert.Contains("★★★☆☆", ekran.Yaz());
        Assert.Contains("Geç teslim", ekran.Yaz());
        // The seeded request is already approved, so it offers no submit button.
        Assert.DoesNotContain("ONAYA GÖNDER", ekran.Yaz());

        var taslak = await Taslak("Beyaz tahta kalemi");
        await Git(ekran, $"talepdetay?id={taslak.Id}");
        _kullanici.Cevaplar.Enqueue("evet");
        await ekran.Dokun("ONAYA GÖNDER");
        Assert.Contains("Onay Bekliyor", ekran.Yaz());
        Assert.DoesNotContain("ONAYA GÖNDER", ekran.Yaz());
    }

    [Fact]
    public async Task Kurallar_BosTalepReddedilir_IslemAnahtariBasarisizKayittaKalirBasariylaYenilenir()
    {
        var ekran = await Giris();
        await Git(ekran, "talepolustur");
        var vm = (TalepOlusturViewModel)ekran.Sayfa.BindingContext;
        // Reads the private idempotency key by its field name; renaming that field breaks this
        // test.
        string Anahtar() => (string)typeof(TalepOlusturViewModel).GetField("_islemAnahtari", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(vm)!;
        var ilk = Anahtar();
        await ekran.Dokun("KAYDET (TASLAK)");
        // An empty request is refused before anything is sent, with this exact message.
        Assert.Equal((true, "Talep boş — en az bir satır ekleyin."), (vm.HataVar, vm.DurumMesaji));

        await ekran.Yaz("Serbest ad", "Zımba teli");
        await ekran.Dokun("EKLE");
        CyriviaApiClient.ApiAdresiAyarla("http://127.0.0.1:9/"); // the server is out of reach
        await ekran.Dokun("KAYDET (TASLAK)");
        Assert.True(vm.HataVar);
        // A failed save keeps the same key, so a retry cannot create a second request.
        Assert.Equal(ilk, Anahtar());

        // The address is set through a static call, so it is put back before the retry.
        CyriviaApiClient.ApiAdresiAyarla(sunucu.Adres);
        await ekran.Dokun("KAYDET (TASLAK)");
        Assert.Equal("Taslak kaydedildi.", vm.DurumMesaji);
        // After a success the key is replaced, so the next save counts as a new operation.
        Assert.NotEqual(ilk, Anahtar());
    }

    [Fact]
    public async Task Kurallar_YalnizTaslakDuzenlenirVeSilinir()
    {
        var ekran = await Giris();
        await Git(ekran, "taleplerim");
        var liste = (TaleplerimViewModel)ekran.Sayfa.BindingContext;
        // Only drafts get an edit button, so their count equals the number of buttons rendered.
        Assert.Equal(liste.Talepler.Count(t => t.TaslakMi), Regex.Matches(ekran.Yaz(), "<Düzenle>").Count);
        var onayli = liste.Talepler.Single(t => t.Id == 1);
        // The approved request has no buttons on screen, so the commands are run directly. The
        // page stays put and the request survives on the server.
        await liste.DuzenleCommand.ExecuteAsync(onayli);
        await liste.SilCommand.ExecuteAsync(onayli); // no question asked (an unanswered one would throw)
        Assert.Contains("TaleplerimPage", ekran.Yaz());
        Assert.True((await Api.TalepDetayAsync(1)).BasariliMi);
    }
}
