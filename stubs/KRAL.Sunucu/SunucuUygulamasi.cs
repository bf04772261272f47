// Server stand-in for the CYRIVIA web API (api/v1/...): the endpoints this app's screens reach through
// CyriviaApiClient and OperasyonApiServisi, over the in-memory data of Veri.cs, answering in the JSON shapes of the
// app's DTOs (web defaults, camelCase). Errors are {"error": "..."} with 400/401/403/404/409. Calls that only other
// apps of the suite make (dashboard, notifications, calls, warehouse, stock counts, dispatch lists) are not served.
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

/// <summary>
/// Builds a minimal API over one Veri. A middleware runs requests one at a time behind a semaphore.
/// Outside login, refresh and logout it maps the Bearer token to a user in HttpContext.Items for K,
/// and answers 401 when the token is unknown or expired. Most handlers check Kullanici.Izinli with
/// a permission code and an action letter. Requisitions go from draft 0 to 1 on submit, which also
/// creates quotations, then to 2 or 3 by an approver; support requests go 0, 1 on claim, 3 on
/// resolve and 4 when the owner closes. A create repeated with the same Idempotency-Key gets its
/// first answer back.
/// </summary>
public static class SunucuUygulamasi
{
    const string PR = "PURCH.REQUISITIONS.VIEW", SR = "SRV.REQUESTS.VIEW", PD = "HR.PDKS.VIEW";
    static readonly string[] AcikYollar = ["/api/v1/auth/login", "/api/v1/auth/refresh", "/api/v1/auth/logout"];

    static readonly HttpClient Sayfa = new() { Timeout = TimeSpan.FromSeconds(3) };

    static IResult Hata(int kod, string mesaj) => Results.Json(new { error = mesaj }, statusCode: kod);
    static IResult Yasak() => Hata(403, "Bu işlem için yetkiniz yok.");
    static Kullanici K(HttpContext c) => (Kullanici)c.Items["k"]!;
    static bool Icerir(string? s, string? q) => !string.IsNullOrWhiteSpace(q) && s != null
        && (s.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || Veri.Tr.CompareInfo.IndexOf(s, q.Trim(), System.Globalization.CompareOptions.IgnoreCase) >= 0);
    static decimal Saat(Vurus x) => x.Cikis is { } c ? Math.Round((decimal)(c - x.Giris).TotalHours, 2) : 0;
    static int Gec(Vurus x) => Math.Max(0, (int)(x.Giris.TimeOfDay - Veri.VardiyaBaslangic).TotalMinutes);

    public static WebApplication Olustur(string[] args)
    {
        var b = WebApplication.CreateBuilder(args);
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
        var app = b.Build();
        var v = new Veri();
        var kilit = new SemaphoreSlim(1, 1);

        // One request at a time over the data; every path but login/refresh/logout needs a live Bearer token.
        app.Use(async (c, next) =>
        {
            await kilit.WaitAsync();
            try
            {
                if (!AcikYollar.Contains(c.Request.Path.Value?.TrimEnd('/').ToLowerInvariant()))
                {
                    var h = c.Request.Headers.Authorization.ToString();
                    var o = h.StartsWith("Bearer ") ? v.Oturumlar.FirstOrDefault(x => x.Erisim == h[7..].Trim()) : null;
                    if (o == null || o.Bitis < DateTime.UtcNow)
                    {
                        await Hata(401, "Oturum geçersiz ya da süresi dolmuş — tekrar giriş yapın.").ExecuteAsync(c);
                        return;
                    }
                    c.Items["k"] = v.Kullanicilar.First(k => k.Id == o.KullaniciId);
                }
                await next(c);
            }
            finally { kilit.Release(); }
        });

        // A write sent again with the same Idempotency-Key gets the first answer back, marked as replayed.
        bool Tekrar(HttpContext c, out IResult r)
        {
            r = null!;
            var a = c.Request.Headers["Idempotency-Key"].ToString();
            if (a == "" || !v.Anahtarlar.TryGetValue(K(c).Id + "|" + a, out var onceki)) return false;
            c.Response.Headers["Idempotency-Replayed"] = "true";
            r = Results.Json(onceki);
            return true;
        }
        IResult Hatirla(HttpContext c, object sonuc)
        {
            var a = c.Request.Headers["Idempotency-Key"].ToString();
            if (a != "") v.Anahtarlar[K(c).Id + "|" + a] = sonuc;
            return Results.Json(sonuc);
        }

        var api = app.MapGroup("/api/v1");

        // ---- auth ----
        object Ben(Kullanici k) => new
        {
            userId = k.Id, username = k.Ad, fullName = k.AdSoyad, isAdmin = k.Yonetici, roles = new[] { k.Rol }, roleDisplay = k.Rol,
            serverTimeUtc = DateTime.UtcNow, permissions = k.Izinler, salesMobileEnabled = k.SatisMobil, employeeId = k.Id,
            mustChangePassword = k.SifreDegismeli,
        };
        object Token(Kullanici k)
        {
            var o = new Oturum { Erisim = Guid.NewGuid().ToString("N"), Yenileme = Guid.NewGuid().ToString("N"), KullaniciId = k.Id, Bitis = DateTime.UtcNow.AddHours(1) };
            v.Oturumlar.Add(o);
            return new { accessToken = o.Erisim, refreshToken = o.Yenileme, expiresIn = 3600, me = Ben(k) };
        }
        api.MapPost("/auth/login", (GirisGovde g) =>
        {
            if (string.IsNullOrWhiteSpace(g.KullaniciAdi) || string.IsNullOrEmpty(g.Parola)) return Hata(400, "Kullanıcı adı ve şifre gerekli.");
            var k = v.Kullanicilar.FirstOrDefault(x => string.Equals(x.Ad, g.KullaniciAdi.Trim(), StringComparison.OrdinalIgnoreCase));
            return k == null || k.Parola != g.Parola ? Hata(401, "Kullanıcı adı veya şifre hatalı.") : Results.Json(Token(k));
        });
        api.MapPost("/auth/refresh", (YenileGovde g) =>
        {
            var o = v.Oturumlar.FirstOrDefault(x => x.Yenileme == g.RefreshToken);
            if (o == null) return Hata(401, "Oturum yenilenemedi — tekrar giriş yapın.");
            v.Oturumlar.Remove(o);
            return Results.Json(Token(v.Kullanicilar.First(k => k.Id == o.KullaniciId)));
        });
        api.MapPost("/auth/logout", (YenileGovde g) =>
        {
            v.Oturumlar.RemoveAll(x => x.Yenileme == g.RefreshToken);
            return Results.Json(new { cikis = true });
        });
        api.MapGet("/auth/me", (HttpContext c) => Results.Json(Ben(K(c))));
        api.MapPost("/auth/change-password", (HttpContext c, SifreGovde g) =>
        {
            var k = K(c);
            if (g.EskiSifre != k.Parola) return Hata(400, "Mevcut şifre hatalı.");
            if ((g.YeniSifre ?? "").Length < 6) return Hata(400, "Yeni şifre en az 6 karakter olmalı.");
            k.Parola = g.YeniSifre!;
            k.SifreDegismeli = false;
            return Results.Json(new { degisti = true });
        });

        // ---- lookups ----
        object UrunM(Urun u) => new { id = u.Id, kod = u.Kod, ad = u.Ad, temelBirimId = u.TemelBirimId, temelBirimKodu = v.Birimler.First(x => x.Id == u.TemelBirimId).Kod };
        api.MapGet("/lookups/products/search", (string? q, int? limit) => Results.Json(v.Urunler
            .Where(u => Icerir(u.Ad, q) || Icerir(u.Kod, q) || u.Barkod == q?.Trim()).Take(limit ?? 30).Select(UrunM)));
        api.MapGet("/lookups/barcode/{kod}", (string kod) =>
            v.Urunler.FirstOrDefault(u => u.Barkod == kod || string.Equals(u.Kod, kod, StringComparison.OrdinalIgnoreCase)) is { } u
                ? Results.Json(UrunM(u)) : Hata(404, $"Barkod tanınmadı: {kod}"));
        api.MapGet("/lookups/units", () => Results.Json(v.Birimler));

        // ---- purchase: requisitions ----
        object Ozet(Talep t) => new
        {
            id = t.Id, talepNo = t.No, tarih = t.Tarih, durum = t.Durum, durumMetni = Veri.TalepDurumu(t.Durum),
            oncelikMetni = Veri.TalepOnceligi(t.Oncelik), satirSayisi = t.Satirlar.Count, tahminiToplam = t.Toplam, redNedeni = t.RedNedeni,
        };
        object TeklifM(Teklif x) => new
        {
            id = x.Id, firma = x.Firma, durumMetni = x.Secildi ? "Seçildi" : "Teklif verdi", secildiMi = x.Secildi,
            toplamMetni = x.Toplam.ToString("N2", Veri.Tr) + " ₺", teslimMetni = $"{x.TeslimGun} gün içinde teslim", yildiz = x.Yildiz, yildizNotu = x.YildizNotu,
        };
        // The owner may do what the permission allows; approvers (A) may also read any requisition.
        IResult? TalepBul(HttpContext c, int id, char eylem, out Talep t)
        {
            var k = K(c);
            t = v.Talepler.FirstOrDefault(x => x.Id == id)!;
            if (!k.Izinli(PR, eylem)) return Yasak();
            if (t == null) return Hata(404, "Talep bulunamadı.");
            if (t.SahipId != k.Id && !(eylem == 'R' && k.Izinli(PR, 'A'))) return Hata(403, "Bu talep size ait değil.");
            if (eylem != 'R' && t.Durum != 0) return Hata(409, "Yalnız taslak talepler değiştirilebilir, silinebilir ya da onaya gönderilebilir.");
            return null;
        }
        // Lines are completed from the product, unit and supplier records they name.
        IResult? Hazirla(TalepGovde g)
        {
            if (g.Satirlar.Count == 0) return Hata(400, "Talepte en az bir satır olmalı.");
            foreach (var s in g.Satirlar)
            {
                if (v.Urunler.FirstOrDefault(x => x.Id == s.ProductId) is { } u)
                {
                    if (string.IsNullOrWhiteSpace(s.Ad)) s.Ad = u.Ad;
                    s.Kod ??= u.Kod;
                    if (s.UnitId == 0) s.UnitId = u.TemelBirimId;
                }
                if ((v.Birimler.FirstOrDefault(x => x.Id == s.UnitId) ?? v.Birimler.FirstOrDefault(x => x.Kod == s.BirimKodu)) is { } br)
                    (s.UnitId, s.BirimKodu) = (br.Id, br.Kod);
                foreach (var a in s.Adaylar) a.KayitliAd ??= v.Tedarikciler.FirstOrDefault(x => x.Id == a.SupplierId)?.Ad;
            }
            return null;
        }
        api.MapGet("/purchase/requisitions/mine", (HttpContext c, int? skip, int? take) => !K(c).Izinli(PR, 'R') ? Yasak()
            : Results.Json(v.Talepler.Where(t => t.SahipId == K(c).Id).OrderByDescending(t => t.Tarih).ThenByDescending(t => t.Id)
                .Skip(skip ?? 0).Take(take ?? 20).Select(Ozet)));
        api.MapGet("/purchase/requisitions/{id:int}", (HttpContext c, int id) => TalepBul(c, id, 'R', out var t) ?? Results.Json(new
        {
            id = t.Id, talepNo = t.No, tarih = t.Tarih, durum = t.Durum, durumMetni = Veri.TalepDurumu(t.Durum), oncelik = t.Oncelik,
            oncelikMetni = Veri.TalepOnceligi(t.Oncelik), gerekenTarih = t.GerekenTarih, amac = t.Amac, tahminiToplam = t.Toplam,
            redNedeni = t.RedNedeni, satirlar = t.Satirlar,
        }));
        api.MapPost("/purchase/requisitions", (HttpContext c, TalepGovde g) =>
        {
            if (!K(c).Izinli(PR, 'C')) return Yasak();
            if (Tekrar(c, out var r)) return r;
            if (Hazirla(g) is { } h) return h;
            var t = v.TalepEkle(K(c).Id, 0, g.Oncelik, g.Amac, DateTime.Now, g.Satirlar);
            t.GerekenTarih = g.GerekenTarih;
            return Hatirla(c, new { id = t.Id, talepNo = t.No });
        });
        api.MapPut("/purchase/requisitions/{id:int}", (HttpContext c, int id, TalepGovde g) =>
        {
            if ((TalepBul(c, id, 'U', out var t) ?? Hazirla(g)) is { } h) return h;
            (t.Oncelik, t.GerekenTarih, t.Amac, t.Satirlar) = (g.Oncelik, g.GerekenTarih, g.Amac, g.Satirlar);
            return Results.Json(new { id = t.Id, talepNo = t.No });
        });
        api.MapDelete("/purchase/requisitions/{id:int}", (HttpContext c, int id) =>
        {
            if (TalepBul(c, id, 'D', out var t) is { } h) return h;
            v.Talepler.Remove(t);
            return Results.Json(new { id, silindi = true });
        });
        api.MapPost("/purchase/requisitions/{id:int}/submit", (HttpContext c, int id) =>
        {
            if (TalepBul(c, id, 'U', out var t) is { } h) return h;
            t.Durum = 1;
            v.TeklifleriAl(t);
            return Results.Json(new { id, durum = t.Durum });
        });
        api.MapGet("/purchase/requisitions/{id:int}/quotations", (HttpContext c, int id) =>
            TalepBul(c, id, 'R', out var t) ?? Results.Json(v.Teklifler.Where(x => x.TalepId == t.Id).Select(TeklifM)));
        api.MapPost("/purchase/quotations/{id:int}/rate", (HttpContext c, int id, PuanGovde g) =>
        {
            var x = v.Teklifler.FirstOrDefault(q => q.Id == id);
            if (x == null) return Hata(404, "Teklif bulunamadı.");
            if (TalepBul(c, x.TalepId, 'R', out _) is { } h) return h;
            if (g.Yildiz is < 1 or > 5) return Hata(400, "Puan 1 ile 5 yıldız arasında olmalı.");
            (x.Yildiz, x.YildizNotu) = (g.Yildiz, string.IsNullOrWhiteSpace(g.Not) ? null : g.Not.Trim());
            return Results.Json(TeklifM(x));
        });
        api.MapGet("/purchase/suppliers/search", (HttpContext c, string? q, int? limit) => !K(c).Izinli(PR, 'R') ? Yasak()
            : Results.Json(v.Tedarikciler.Where(x => Icerir(x.Ad, q)).Take(limit ?? 10).Select(x => new { id = x.Id, ad = x.Ad })));
        api.MapGet("/purchase/suppliers/{id:int}/contacts", (HttpContext c, int id) => !K(c).Izinli(PR, 'R') ? Yasak()
            : v.Tedarikciler.FirstOrDefault(x => x.Id == id) is { } t ? Results.Json(t.Irtibatlar) : Hata(404, "Tedarikçi bulunamadı."));
        // A product's (or a free name's) past: purchases, agreements and earlier requisition lines.
        api.MapGet("/purchase/requisitions/history", (HttpContext c, int? productId, string? q) =>
        {
            if (!K(c).Izinli(PR, 'R')) return Yasak();
            bool Eslesir(int? urunId, string? ad) => productId > 0 ? urunId == productId : Icerir(ad, q);
            Urun U(int id) => v.Urunler.First(u => u.Id == id);
            string Firma(int id) => v.Tedarikciler.First(x => x.Id == id).Ad;
            var alislar = v.Alislar.Where(a => Eslesir(a.UrunId, U(a.UrunId).Ad)).OrderByDescending(a => a.Tarih)
                .Select(a => new Gecmis(a.Tarih, string.Create(Veri.Tr, $"{Firma(a.TedarikciId)} · {a.Miktar:0.##} {v.Birimler.First(x => x.Id == U(a.UrunId).TemelBirimId).Kod}"), a.BirimFiyat)).ToList();
            var anlasmalar = v.Anlasmalar.Where(a => Eslesir(a.UrunId, U(a.UrunId).Ad))
                .Select(a => new Gecmis(a.Bitis, $"{Firma(a.TedarikciId)} · {a.Bitis:dd.MM.yyyy} tarihine kadar", a.BirimFiyat)).ToList();
            var talepler = v.Talepler.SelectMany(t => t.Satirlar.Where(s => Eslesir(s.ProductId, s.Ad))
                    .Select(s => new Gecmis(t.Tarih, string.Create(Veri.Tr, $"{t.No} · {Veri.TalepDurumu(t.Durum)} · {s.Miktar:0.##} {s.BirimKodu}"), s.TahminiBirimFiyat)))
                .OrderByDescending(x => x.Tarih).Take(10).ToList();
            return Results.Json(new
            {
                varMi = alislar.Count + anlasmalar.Count + talepler.Count > 0, sonAlis = alislar.FirstOrDefault(),
                fiyatGecmisi = alislar.Take(10), anlasmalar, oncekiTalepler = talepler,
            });
        });
        // The page the link names is read (3 s at most): title from og:title or <title>, image from og:image, price from a
        // price meta tag; else the title comes from the link itself (its last path segment, dashes to spaces) with no image or price.
        api.MapPost("/purchase/link-preview", async (HttpContext c, LinkGovde g) =>
        {
            if (!K(c).Izinli(PR, 'C')) return Yasak();
            if (!Uri.TryCreate(g.Url?.Trim(), UriKind.Absolute, out var u) || u.Scheme is not ("http" or "https"))
                return Hata(400, "Geçerli bir bağlantı değil.");
            var parca = u.Segments.Select(x => Uri.UnescapeDataString(x.Trim('/'))).LastOrDefault(x => x != "");
            var baslik = parca == null ? u.Host : Regex.Replace(parca, @"\.(html?|php|aspx?)$", "").Replace('-', ' ').Replace('_', ' ').Trim();
            var sayfa = "";
            try { sayfa = await Sayfa.GetStringAsync(u); } catch { }
            string? Oku(string desen) => Regex.Match(sayfa, desen, RegexOptions.IgnoreCase | RegexOptions.Singleline) is { Success: true } m
                && System.Net.WebUtility.HtmlDecode(m.Groups[1].Value).Trim() is { Length: > 0 } x ? x : null;
            string? Meta(string ad) => Oku($@"<[^>]+(?:property|name|itemprop)=[""'](?:{ad})[""'][^>]*content=[""']([^""']*)");
            var fiyat = decimal.TryParse(Meta("(?:product|og):price:amount|price"), System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : (decimal?)null;
            return Results.Json(new { url = u.ToString(), baslik = Meta("og:title") ?? Oku("<title[^>]*>(.*?)</title>") ?? baslik, gorselUrl = Meta("og:image"), fiyat });
        });
        api.MapGet("/purchase/requisitions/pending", (HttpContext c) => !K(c).Izinli(PR, 'A') ? Yasak()
            : Results.Json(v.Talepler.Where(t => t.Durum == 1).OrderByDescending(t => t.Oncelik).ThenBy(t => t.Tarih).Select(t =>
            {
                var s = v.Kullanicilar.First(k => k.Id == t.SahipId);
                return new
                {
                    id = t.Id, talepNo = t.No, talepEden = s.AdSoyad, departman = s.Departman, oncelik = t.Oncelik, tarih = t.Tarih,
                    satirSayisi = t.Satirlar.Count, tahminiToplam = t.Toplam, amac = t.Amac,
                };
            })));
        IResult? Karar(HttpContext c, int id, out Talep t)
        {
            t = v.Talepler.FirstOrDefault(x => x.Id == id)!;
            if (!K(c).Izinli(PR, 'A')) return Yasak();
            if (t == null) return Hata(404, "Talep bulunamadı.");
            return t.Durum != 1 ? Hata(409, "Talep onay beklemiyor (durumu değişmiş olabilir).") : null;
        }
        api.MapPost("/purchase/requisitions/{id:int}/approve", (HttpContext c, int id) =>
        {
            if (Karar(c, id, out var t) is { } h) return h;
            t.Durum = 2;
            return Results.Json(new { id, durum = t.Durum });
        });
        api.MapPost("/purchase/requisitions/{id:int}/reject", (HttpContext c, int id, RedGovde? g) =>
        {
            if (Karar(c, id, out var t) is { } h) return h;
            if (string.IsNullOrWhiteSpace(g?.Reason)) return Hata(400, "Red gerekçesi gerekli.");
            (t.Durum, t.RedNedeni) = (3, g.Reason.Trim());
            return Results.Json(new { id, durum = t.Durum });
        });

        // ---- support ----
        object DestekM(Destek d) => new
        {
            id = d.Id, talepNo = d.No, tip = d.Tip, baslik = d.Baslik, tarih = d.Tarih, durum = d.Durum, durumMetni = Veri.DestekDurumu(d.Durum),
            oncelikMetni = Veri.DestekOnceligi(d.Oncelik), atananAd = v.Kullanicilar.FirstOrDefault(k => k.Id == d.AtananId)?.AdSoyad, cozumNotu = d.CozumNotu,
        };
        IResult? DestekBul(HttpContext c, int id, bool ekip, out Destek d)
        {
            d = v.Destekler.FirstOrDefault(x => x.Id == id)!;
            if (ekip && !K(c).Izinli(SR, 'U')) return Yasak();
            return d == null ? Hata(404, "Destek talebi bulunamadı.") : null;
        }
        api.MapPost("/support/requests", (HttpContext c, DestekGovde g) =>
        {
            if (Tekrar(c, out var r)) return r;
            if (string.IsNullOrWhiteSpace(g.Baslik)) return Hata(400, "Başlık gerekli.");
            if (g.Tip is not (1 or 2)) return Hata(400, "Talep tipi IT ya da Teknik olmalı.");
            var d = new Destek
            {
                Id = v.Destekler.Count + 1, No = $"DST-{v.Destekler.Count + 1:0000}", SahipId = K(c).Id, Tip = g.Tip, Baslik = g.Baslik.Trim(),
                Aciklama = g.Aciklama, Konum = g.Konum, Oncelik = g.Oncelik, Tarih = DateTime.UtcNow,
            };
            v.Destekler.Add(d);
            return Hatirla(c, new { id = d.Id, talepNo = d.No });
        });
        api.MapGet("/support/requests/mine", (HttpContext c, int? skip, int? take) => Results.Json(v.Destekler.Where(d => d.SahipId == K(c).Id)
            .OrderByDescending(d => d.Tarih).Skip(skip ?? 0).Take(take ?? 20).Select(DestekM)));
        api.MapGet("/support/requests/open", (HttpContext c) => !K(c).Izinli(SR, 'U') ? Yasak()
            : Results.Json(v.Destekler.Where(d => d.Durum == 0 && d.AtananId == null).OrderByDescending(d => d.Oncelik).ThenBy(d => d.Tarih).Select(DestekM)));
        api.MapGet("/support/requests/assigned", (HttpContext c) => !K(c).Izinli(SR, 'U') ? Yasak()
            : Results.Json(v.Destekler.Where(d => d.AtananId == K(c).Id && d.Durum is 1 or 2).OrderBy(d => d.Tarih).Select(DestekM)));
        api.MapPost("/support/requests/{id:int}/claim", (HttpContext c, int id) =>
        {
            if (DestekBul(c, id, true, out var d) is { } h) return h;
            if (d.Durum != 0 || d.AtananId != null) return Hata(409, "Talebi başka bir kullanıcı üstlenmiş.");
            (d.Durum, d.AtananId) = (1, K(c).Id);
            return Results.Json(DestekM(d));
        });
        api.MapPost("/support/requests/{id:int}/resolve", (HttpContext c, int id, CozumGovde? g) =>
        {
            if (DestekBul(c, id, true, out var d) is { } h) return h;
            if (d.AtananId != K(c).Id) return Hata(403, "Bu talep size atanmamış.");
            if (d.Durum is not (1 or 2)) return Hata(409, "Talep çözülebilir durumda değil.");
            (d.Durum, d.CozumNotu) = (3, g?.ResolutionNote?.Trim()); // the note is optional in the app
            return Results.Json(DestekM(d));
        });
        api.MapPost("/support/requests/{id:int}/close", (HttpContext c, int id) =>
        {
            if (DestekBul(c, id, false, out var d) is { } h) return h;
            if (d.SahipId != K(c).Id) return Hata(403, "Talebi yalnız sahibi kapatabilir.");
            if (d.Durum != 3) return Hata(409, "Yalnız çözülmüş talepler kapatılabilir.");
            d.Durum = 4;
            return Results.Json(DestekM(d));
        });

        // ---- hr attendance (shift "Gündüz" 08:00–17:00 for everyone; times are the server's local time) ----
        api.MapGet("/hr/attendance/today", (HttpContext c) =>
        {
            var k = K(c);
            if (!k.Izinli(PD, 'R')) return Yasak();
            var acik = v.Vuruslar.LastOrDefault(x => x.KullaniciId == k.Id && x.Cikis == null);
            var x = acik ?? v.Vuruslar.LastOrDefault(x => x.KullaniciId == k.Id && x.Giris.Date == DateTime.Today);
            return Results.Json(new
            {
                vardiyaAdi = "Gündüz", vardiyaBaslangic = Veri.VardiyaBaslangic, vardiyaBitis = Veri.VardiyaBitis,
                girisZamani = x?.Giris, cikisZamani = x?.Cikis, gecDakika = x == null ? 0 : Gec(x), calismaSaati = x == null ? 0 : Saat(x),
                acikGeceKaydi = acik != null && acik.Giris.Date < DateTime.Today,
            });
        });
        api.MapPost("/hr/attendance/clock-in", (HttpContext c) =>
        {
            var k = K(c);
            if (!k.Izinli(PD, 'R')) return Yasak();
            if (v.Vuruslar.Any(x => x.KullaniciId == k.Id && x.Cikis == null)) return Hata(409, "Zaten giriş yaptınız — önce çıkış yapın.");
            var x = new Vurus { KullaniciId = k.Id, Giris = DateTime.Now };
            v.Vuruslar.Add(x);
            return Results.Json(new { mesaj = $"Giriş kaydedildi: {x.Giris:HH:mm}" + (Gec(x) > 0 ? $" ({Gec(x)} dk geç)" : "") });
        });
        api.MapPost("/hr/attendance/clock-out", (HttpContext c) =>
        {
            var k = K(c);
            if (!k.Izinli(PD, 'R')) return Yasak();
            if (v.Vuruslar.LastOrDefault(x => x.KullaniciId == k.Id && x.Cikis == null) is not { } x)
                return Hata(409, "Giriş vuruşu yok — önce giriş yapın.");
            x.Cikis = DateTime.Now;
            return Results.Json(new { mesaj = $"Çıkış kaydedildi: {x.Cikis:HH:mm} · {Saat(x).ToString("0.##", Veri.Tr)} saat" });
        });
        api.MapGet("/hr/attendance/summary", (HttpContext c, int? yil, int? ay) =>
        {
            var k = K(c);
            if (!k.Izinli(PD, 'R')) return Yasak();
            var gunler = v.Vuruslar.Where(x => x.KullaniciId == k.Id && x.Giris.Year == (yil ?? DateTime.Today.Year) && x.Giris.Month == (ay ?? DateTime.Today.Month))
                .GroupBy(x => x.Giris.Date).OrderBy(g => g.Key)
                .Select(g => new
                {
                    tarih = g.Key, girisZamani = (DateTime?)g.Min(x => x.Giris), cikisZamani = g.Max(x => x.Cikis),
                    calismaSaati = g.Sum(Saat), gecDakika = Gec(g.MinBy(x => x.Giris)!),
                }).ToList();
            return Results.Json(new
            {
                calisilanGun = gunler.Count, toplamCalismaSaati = gunler.Sum(g => g.calismaSaati), gecGun = gunler.Count(g => g.gecDakika > 0), gunler,
            });
        });
        return app;
    }
}
