// Server stand-in for the CYRIVIA web API: its data, kept in memory and seeded at start
// (users, units, products, suppliers, past purchases, requisitions, support tickets, punches).
using System.Globalization;

/// <summary>
/// Holds every list the server reads and writes, seeded in the constructor relative to today's
/// date: five users with permission rows, units, products, suppliers, past purchases and
/// agreements, four requisitions, three support tickets and weekday punches for users 1 and 2.
/// Kullanici.Izinli grants an action letter through a matching Izin row, and always for Yonetici.
/// TalepEkle numbers requisitions from a private counter as ST-0001 upward. TeklifleriAl takes
/// supplier names from line candidates, else from past purchases of the lines' products, else the
/// first two suppliers. It prices each quote from the lines' estimate, else the last purchase
/// price, else 100, shifted by a rule based on the length of the supplier's name.
/// </summary>
public sealed record Izin(string Code, bool C, bool R, bool U, bool D, bool A, bool E);

public sealed class Kullanici
{
    public int Id; public string Ad = "", Parola = "", AdSoyad = "", Rol = "", Departman = "";
    public bool SifreDegismeli, Yonetici, SatisMobil; public List<Izin> Izinler = new();
    public bool Izinli(string kod, char e) => Yonetici || Izinler.Any(i => i.Code == kod && e switch
        { 'C' => i.C, 'R' => i.R, 'U' => i.U, 'D' => i.D, 'A' => i.A, 'E' => i.E, _ => false });
}

public sealed class Oturum { public string Erisim = "", Yenileme = ""; public int KullaniciId; public DateTime Bitis; }
public sealed record Birim(int Id, string Kod, string Ad);
public sealed record Urun(int Id, string Kod, string Ad, string Barkod, int TemelBirimId);
public sealed record Irtibat(int Id, string Ad, string? Telefon, string? Eposta, bool Birincil);
public sealed record Tedarikci(int Id, string Ad, List<Irtibat> Irtibatlar);
public sealed record Alis(DateTime Tarih, int UrunId, int TedarikciId, decimal BirimFiyat, decimal Miktar);
public sealed record Anlasma(int UrunId, int TedarikciId, decimal BirimFiyat, DateTime Bitis);

// Request bodies and requisition lines, in the JSON shape the app sends (TalepOlusturGovde, TalepSatirM, TalepAdayM).
public sealed class Aday
{
    public int? SupplierId { get; set; } public int? SupplierContactId { get; set; }
    public string? KayitliAd { get; set; } public string? CompanyName { get; set; } public string? ContactName { get; set; }
    public string? Phone { get; set; } public string? Email { get; set; } public string? Note { get; set; }
    public bool IsPreferred { get; set; }
}

public sealed class Satir
{
    public int? ProductId { get; set; } public string Ad { get; set; } = ""; public string? Kod { get; set; }
    public string? Marka { get; set; } public string? Model { get; set; } public int UnitId { get; set; }
    public string? BirimKodu { get; set; } public decimal Miktar { get; set; } public decimal? TahminiBirimFiyat { get; set; }
    public string? ProductUrl { get; set; } public string? GorselUrl { get; set; } public string? Not { get; set; }
    public string? Aciklama { get; set; } public string? SatinAlmaNotu { get; set; }
    public List<Aday> Adaylar { get; set; } = new();
}

public sealed class TalepGovde
{
    public int Oncelik { get; set; } public DateTime? GerekenTarih { get; set; } public string? Amac { get; set; }
    public List<Satir> Satirlar { get; set; } = new();
}

public sealed record GirisGovde(string? KullaniciAdi, string? Parola);
public sealed record YenileGovde(string? RefreshToken);
public sealed record SifreGovde(string? EskiSifre, string? YeniSifre);
public sealed record PuanGovde(int Yildiz, string? Not);
public sealed record LinkGovde(string? Url);
public sealed record RedGovde(string? Reason);
public sealed record CozumGovde(string? ResolutionNote);
public sealed record DestekGovde(int Tip, string? Baslik, string? Aciklama, string? Konum, int Oncelik);

public sealed record Gecmis(DateTime Tarih, string Etiket, decimal? BirimFiyat);

public sealed class Talep
{
    public int Id, SahipId, Durum, Oncelik; public string No = ""; public DateTime Tarih; public DateTime? GerekenTarih;
    public string? Amac, RedNedeni; public List<Satir> Satirlar = new();
    public decimal Toplam => Satirlar.Sum(s => s.Miktar * (s.TahminiBirimFiyat ?? 0));
}

public sealed class Teklif
{
    public int Id, TalepId, TeslimGun; public string Firma = ""; public decimal Toplam; public bool Secildi;
    public int? Yildiz; public string? YildizNotu;
}

public sealed class Destek
{
    public int Id, SahipId, Tip, Oncelik, Durum; public int? AtananId; public string No = "", Baslik = "";
    public string? Aciklama, Konum, CozumNotu; public DateTime Tarih;
}

public sealed class Vurus { public int KullaniciId; public DateTime Giris; public DateTime? Cikis; }

public sealed class Veri
{
    public static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");
    public static readonly TimeSpan VardiyaBaslangic = new(8, 0, 0), VardiyaBitis = new(17, 0, 0);
    public static string TalepDurumu(int d) => d switch { 0 => "Taslak", 1 => "Onay Bekliyor", 2 => "Onaylandı", 3 => "Reddedildi", _ => "?" };
    public static string TalepOnceligi(int o) => o switch { 0 => "Düşük", 1 => "Normal", 2 => "Yüksek", 3 => "Acil", _ => "?" };
    public static string DestekDurumu(int d) => d switch { 0 => "Bekliyor", 1 => "Atandı", 2 => "Süreçte", 3 => "Çözüldü", 4 => "Kapalı", _ => "?" };
    public static string DestekOnceligi(int o) => o switch { 0 => "Düşük", 1 => "Normal", 2 => "Yüksek", 3 => "Kritik", _ => "?" };

    public readonly List<Oturum> Oturumlar = new();
    public readonly Dictionary<string, object> Anahtarlar = new();
    public readonly List<Kullanici> Kullanicilar = new()
    {
        new() { Id = 1, Ad = "ali", Parola = "ali123", AdSoyad = "Ali Yılmaz", Rol = "Personel", Departman = "Depo",
            Izinler = { new("PURCH.REQUISITIONS.VIEW", true, true, true, true, false, false), new("HR.PDKS.VIEW", false, true, false, false, false, false),
                        new("SRV.REQUESTS.VIEW", true, true, false, false, false, false) } },
        new() { Id = 2, Ad = "ayse", Parola = "ayse123", AdSoyad = "Ayşe Demir", Rol = "Satınalma Onaycısı", Departman = "Satınalma",
            Izinler = { new("PURCH.REQUISITIONS.VIEW", true, true, true, true, true, false), new("HR.PDKS.VIEW", false, true, false, false, false, false) } },
        new() { Id = 3, Ad = "mehmet", Parola = "mehmet123", AdSoyad = "Mehmet Kaya", Rol = "Destek Ekibi", Departman = "Bilgi İşlem",
            Izinler = { new("SRV.REQUESTS.VIEW", true, true, true, false, false, false) } },
        new() { Id = 4, Ad = "yeni", Parola = "123456", AdSoyad = "Yeni Personel", Rol = "Personel", Departman = "İnsan Kaynakları", SifreDegismeli = true },
        new() { Id = 5, Ad = "admin", Parola = "admin123", AdSoyad = "Sistem Yöneticisi", Rol = "Yönetici", Departman = "Bilgi İşlem", Yonetici = true, SatisMobil = true },
    };
    public readonly List<Birim> Birimler = new()
    {
        new(1, "ADET", "Adet"), new(2, "KOLI", "Koli"), new(3, "KG", "Kilogram"), new(4, "LT", "Litre"),
        new(5, "PAKET", "Paket"), new(6, "MT", "Metre"),
    };
    public readonly List<Urun> Urunler = new()
    {
        new(1, "KRT-A4-80", "A4 Fotokopi Kağıdı 80 gr", "8690000000011", 5),
        new(2, "TNR-85A", "Toner HP 85A", "8690000000028", 1),
        new(3, "TMZ-SBN-5", "Sıvı Sabun 5 L", "8690000000035", 1),
        new(4, "AMB-STR-50", "Streç Film 50 cm", "8690000000042", 1),
        new(5, "AMB-BNT-45", "Koli Bandı 45 mm", "8690000000059", 1),
        new(6, "ISG-ELD-NT", "İş Eldiveni Nitril", "8690000000066", 5),
        new(7, "MTF-CAY-1", "Siyah Çay", "8690000000073", 3),
    };
    public readonly List<Tedarikci> Tedarikciler = new()
    {
        new(1, "Ofis Dünyası Ltd.", new() { new(11, "Selin Aksoy", "0212 555 10 10", "selin@ofisdunyasi.example", true), new(12, "Murat Er", "0212 555 10 11", null, false) }),
        new(2, "Anadolu Ambalaj A.Ş.", new() { new(21, "Kemal Uçar", "0312 444 20 20", "kemal@anadoluambalaj.example", true) }),
        new(3, "Temiz Kimya San.", new() { new(31, "Derya Koç", "0232 333 30 30", "derya@temizkimya.example", true) }),
        new(4, "Bilişim Market", new() { new(41, "Onur Şen", "0216 222 40 40", "onur@bilisimmarket.example", true), new(42, "Teknik Servis", "0216 222 40 49", "servis@bilisimmarket.example", false) }),
    };
    public readonly List<Alis> Alislar;
    public readonly List<Anlasma> Anlasmalar;
    public readonly List<Talep> Talepler = new();
    public readonly List<Teklif> Teklifler = new();
    public readonly List<Destek> Destekler = new();
    public readonly List<Vurus> Vuruslar = new();

    public Veri()
    {
        var bugun = DateTime.Today;
        Alislar = new()
        {
            new(bugun.AddDays(-120), 1, 1, 95.00m, 50), new(bugun.AddDays(-60), 1, 1, 102.50m, 40), new(bugun.AddDays(-20), 1, 4, 99.90m, 30),
            new(bugun.AddDays(-90), 2, 4, 1450m, 4), new(bugun.AddDays(-30), 2, 1, 1520m, 2), new(bugun.AddDays(-45), 4, 2, 185m, 20),
            new(bugun.AddDays(-45), 5, 2, 32.50m, 100), new(bugun.AddDays(-15), 3, 3, 240m, 10),
        };
        Anlasmalar = new() { new(1, 1, 97.50m, bugun.AddDays(180)), new(4, 2, 180m, bugun.AddDays(90)) };

        Satir S(int urunId, decimal miktar, decimal fiyat, params Aday[] adaylar)
        {
            var u = Urunler.First(x => x.Id == urunId);
            return new() { ProductId = u.Id, Ad = u.Ad, Kod = u.Kod, UnitId = u.TemelBirimId, BirimKodu = Birimler.First(b => b.Id == u.TemelBirimId).Kod,
                Miktar = miktar, TahminiBirimFiyat = fiyat, Adaylar = adaylar.ToList() };
        }
        var t1 = TalepEkle(1, 1, 1, "Ofis kırtasiye ihtiyacı", bugun.AddDays(-10).AddHours(9), [S(1, 20, 100m)]);
        TeklifleriAl(t1); t1.Durum = 2;
        Teklifler[0].Secildi = true; Teklifler[0].Yildiz = 4; Teklifler[0].YildizNotu = "Zamanında teslim etti.";
        var t2 = TalepEkle(1, 1, 1, "Toplantı odası", bugun.AddDays(-7).AddHours(9),
            [new Satir { Ad = "Ergonomik ofis sandalyesi", UnitId = 1, BirimKodu = "ADET", Miktar = 1, TahminiBirimFiyat = 4500m }]);
        TeklifleriAl(t2); t2.Durum = 3; t2.RedNedeni = "Bütçe dışı — gelecek ay yeniden değerlendirilecek.";
        TeklifleriAl(TalepEkle(1, 1, 2, "Depo sevkiyat ambalajı", bugun.AddDays(-2).AddHours(10), [S(4, 10, 185m),
            S(5, 50, 32.50m, new Aday { SupplierId = 2, KayitliAd = "Anadolu Ambalaj A.Ş.", SupplierContactId = 21, ContactName = "Kemal Uçar", IsPreferred = true })]));
        TeklifleriAl(TalepEkle(1, 1, 3, "Muhasebe yazıcısının toneri bitti", bugun.AddDays(-1).AddHours(11), [S(2, 2, 1500m)]));

        DestekEkle(1, 2, "Yazıcı kağıt sıkıştırıyor", "Depo ofisi", 0, null, null, -3);
        DestekEkle(1, 1, "E-posta şifremi unuttum", null, 3, 3, "Şifre sıfırlandı, ilk girişte değiştirin.", -5);
        DestekEkle(2, 1, "Monitör titriyor", "Satınalma", 1, 3, null, -1);

        foreach (var kid in new[] { 1, 2 })
            for (int g = 12; g >= 1; g--)
            {
                var gun = bugun.AddDays(-g);
                if (gun.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
                Vuruslar.Add(new() { KullaniciId = kid, Giris = gun.Add(VardiyaBaslangic).AddMinutes(g % 4 == 0 ? 14 : -6), Cikis = gun.Add(VardiyaBitis).AddMinutes(4) });
            }
    }

    int _sonTalepId;
    public Talep TalepEkle(int sahip, int durum, int oncelik, string? amac, DateTime tarih, List<Satir> satirlar)
    {
        var t = new Talep { Id = ++_sonTalepId, SahipId = sahip, Durum = durum, Oncelik = oncelik, Amac = amac, Tarih = tarih, Satirlar = satirlar };
        t.No = $"ST-{t.Id:0000}";
        Talepler.Add(t);
        return t;
    }

    void DestekEkle(int sahip, int tip, string baslik, string? konum, int durum, int? atanan, string? not, int gun) =>
        Destekler.Add(new() { Id = Destekler.Count + 1, No = $"DST-{Destekler.Count + 1:0000}", SahipId = sahip, Tip = tip, Baslik = baslik,
            Konum = konum, Oncelik = 1, Durum = durum, AtananId = atanan, CozumNotu = not, Tarih = DateTime.UtcNow.AddDays(gun) });

    /// <summary>A submitted requisition goes out for prices: the candidate suppliers of its lines (or, when it names
    /// none, those its products were bought from before, else the first two suppliers) each quote for all lines, from the estimate or the last purchase price.</summary>
    public void TeklifleriAl(Talep t)
    {
        var firmalar = t.Satirlar.SelectMany(s => s.Adaylar)
            .Select(a => a.SupplierId is { } sid ? Tedarikciler.FirstOrDefault(x => x.Id == sid)?.Ad : a.CompanyName)
            .Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f!).Distinct().ToList();
        if (firmalar.Count == 0)
            firmalar = Alislar.Where(a => t.Satirlar.Any(s => s.ProductId == a.UrunId)).Select(a => Tedarikciler.First(x => x.Id == a.TedarikciId).Ad).Distinct().ToList();
        if (firmalar.Count == 0) firmalar = Tedarikciler.Take(2).Select(x => x.Ad).ToList();
        var taban = t.Satirlar.Sum(s => s.Miktar * (s.TahminiBirimFiyat
            ?? Alislar.Where(a => a.UrunId == s.ProductId).OrderBy(a => a.Tarih).LastOrDefault()?.BirimFiyat ?? 100m));
        foreach (var f in firmalar)
            Teklifler.Add(new() { Id = Teklifler.Count + 1, TalepId = t.Id, Firma = f, TeslimGun = 2 + f.Length % 5,
                Toplam = Math.Round(taban * (1m + (f.Length % 7 - 3) / 100m), 2) });
    }
}
