/*
 * Data shapes exchanged with the operations API: product and unit lookups, purchase requisitions
 * with their lines and candidate suppliers, quotes and ratings, approval queue entries, support
 * tickets, and daily and monthly attendance figures. They hold no logic apart from two computed
 * display strings that views bind to, BirimOzet.Gosterim and TeklifOzetM.YildizGosterim.
 * TalepOlusturGovde, for one, is built by TalepOlusturViewModel from the draft lines and sent on
 * save. Non-nullable strings and lists start out empty rather than null, so a freshly created
 * object can be read without null checks.
 */
namespace CYRIVIA.Mobile.Services.Api;

// ── Arama / tanımlar ───────────────────────────────
public class BarkodCozumu
{
    public int Id { get; set; }
    public string Kod { get; set; } = "";
    public string Ad { get; set; } = "";
    /// <summary>
    /// Base unit of the product. Picking a search hit in TalepOlusturViewModel copies TemelBirimId
    /// and TemelBirimKodu into the new line's UnitId and BirimKodu.
    /// </summary>
    public int TemelBirimId { get; set; }
    public string TemelBirimKodu { get; set; } = "";
}

public class DepoOzet { }

public class LokasyonOzet { }

public class BirimOzet
{
    public int Id { get; set; }
    public string Kod { get; set; } = "";
    public string Ad { get; set; } = "";
    /// <summary>
    /// Falls back to the code alone when Ad is null or empty. For example, Kod "KG" with Ad
    /// "Kilogram" gives "KG · Kilogram", while Kod "KG" with no Ad gives just "KG". The unit picker
    /// on the create screen displays this text.
    /// </summary>
    public string Gosterim => string.IsNullOrEmpty(Ad) ? Kod : $"{Kod} · {Ad}";
}

// ── Satınalma talebi ───────────────────────────────
public class TalepOzetiM
{
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
    public DateTime Tarih { get; set; }
    public int Durum { get; set; }
    public string DurumMetni { get; set; } = "";
    public string OncelikMetni { get; set; } = "";
    public int SatirSayisi { get; set; }
    public decimal TahminiToplam { get; set; }
    public string? RedNedeni { get; set; }
}

public class TalepDetayM
{
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
    public DateTime Tarih { get; set; }
    public int Durum { get; set; }
    public string DurumMetni { get; set; } = "";
    /// <summary>
    /// TalepOlusturViewModel uses this number directly as the priority picker index (0 Düşük up to
    /// 3 Acil) when loading a draft.
    /// </summary>
    public int Oncelik { get; set; }
    public string OncelikMetni { get; set; } = "";
    /// <summary>
    /// When null, the create screen shows today's date after loading the draft.
    /// </summary>
    public DateTime? GerekenTarih { get; set; }
    public string? Amac { get; set; }
    public decimal TahminiToplam { get; set; }
    public string? RedNedeni { get; set; }
    public List<TalepSatirM> Satirlar { get; set; } = new();
}

public class TalepSatirM
{
    /// <summary>
    /// Among lines added on the create screen, only product-search picks set this; free-text and
    /// link lines leave it null.
    /// </summary>
    public int? ProductId { get; set; }
    public string Ad { get; set; } = "";
    /// <summary>
    /// TalepOlusturViewModel sends null instead of an empty code and turns a null code back into an
    /// empty one when loading a draft.
    /// </summary>
    public string? Kod { get; set; }
    public string? Marka { get; set; }
    public string? Model { get; set; }
    /// <summary>
    /// A link line gets 0 here when no unit list has been loaded.
    /// </summary>
    public int UnitId { get; set; }
    public string? BirimKodu { get; set; }
    public decimal Miktar { get; set; }
    /// <summary>
    /// For link lines this comes from the preview price, so it may stay null.
    /// </summary>
    public decimal? TahminiBirimFiyat { get; set; }
    public string? ProductUrl { get; set; }
    public string? GorselUrl { get; set; }
    public string? Not { get; set; }
    public string? Aciklama { get; set; }
    public string? SatinAlmaNotu { get; set; }
    /// <summary>
    /// The create screen copies these one by one in both directions between this list and the draft
    /// line's Adaylar.
    /// </summary>
    public List<TalepAdayM> Adaylar { get; set; } = new();
}

/// <summary>Talep satırının aday tedarikçisi (kayıtlı ya da serbest firma).</summary>
public class TalepAdayM
{
    public int? SupplierId { get; set; }
    public int? SupplierContactId { get; set; }
    public string? KayitliAd { get; set; }
    public string? CompanyName { get; set; }
    public string? ContactName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Note { get; set; }
    public bool IsPreferred { get; set; }
}

public class TalepOlusturGovde
{
    /// <summary>
    /// Carries the priority picker index as chosen, so Normal (index 1) is sent as 1.
    /// </summary>
    public int Oncelik { get; set; }
    public DateTime? GerekenTarih { get; set; }
    public string? Amac { get; set; }
    public List<TalepSatirM> Satirlar { get; set; } = new();
}

public class TalepOlusturSonuc
{
    /// <summary>
    /// This becomes the draft id that later saves update and that sending for approval uses;
    /// TalepNo goes into the create screen's title.
    /// </summary>
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
}

public class TeklifOzetM
{
    public int Id { get; set; }
    public string Firma { get; set; } = "";
    public string DurumMetni { get; set; } = "";
    /// <summary>
    /// When true, the detail page's quote card draws a green border and green status text.
    /// </summary>
    public bool SecildiMi { get; set; }
    public string ToplamMetni { get; set; } = "";
    public string TeslimMetni { get; set; } = "";
    public int? Yildiz { get; set; }
    public string? YildizNotu { get; set; }
    /// <summary>
    /// Builds a five-slot star bar: Yildiz 3 gives ★★★☆☆, and a null rating counts as 0 and gives
    /// ☆☆☆☆☆. It is valid for Yildiz 0 to 5, since both repeat counts must be non-negative.
    /// </summary>
    public string YildizGosterim => new string('★', Yildiz ?? 0) + new string('☆', 5 - (Yildiz ?? 0));
}

public class TeklifPuanlaGovde
{
    public int Yildiz { get; set; }
    public string? Not { get; set; }
}

public class TedarikciOzetM
{
    public int Id { get; set; }
    public string Ad { get; set; } = "";
}

public class IrtibatM
{
    public int Id { get; set; }
    public string Ad { get; set; } = "";
    public string? Telefon { get; set; }
    public string? Eposta { get; set; }
    public bool Birincil { get; set; }
}

/// <summary>Ürünün (ya da serbest adın) satın alma geçmişi özeti.</summary>
public class TalepGecmisM
{
    public bool VarMi { get; set; }
    public TalepGecmisSatiriM? SonAlis { get; set; }
    public List<TalepGecmisSatiriM> FiyatGecmisi { get; set; } = new();
    public List<TalepGecmisSatiriM> Anlasmalar { get; set; } = new();
    public List<TalepGecmisSatiriM> OncekiTalepler { get; set; } = new();
}

public class TalepGecmisSatiriM
{
    public DateTime Tarih { get; set; }
    public string Etiket { get; set; } = "";
    public decimal? BirimFiyat { get; set; }
}

public class LinkOnizlemeM
{
    /// <summary>
    /// The create screen falls back to the copied link when Url is empty and uses the link itself
    /// as the line name when Baslik is blank. Fiyat becomes the line's estimated unit price and
    /// GorselUrl its image.
    /// </summary>
    public string Url { get; set; } = "";
    public string Baslik { get; set; } = "";
    public string? GorselUrl { get; set; }
    public decimal? Fiyat { get; set; }
}

public class OnayBekleyenM
{
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
    public string TalepEden { get; set; } = "";
    public string Departman { get; set; } = "";
    public int Oncelik { get; set; }
    public DateTime Tarih { get; set; }
    public int SatirSayisi { get; set; }
    public decimal TahminiToplam { get; set; }
    public string? Amac { get; set; }
}

// ── Destek ─────────────────────────────────────────
public class DestekIslemSonuc { }

public class DestekOlusturGovde
{
    public int Tip { get; set; }
    public string Baslik { get; set; } = "";
    public string? Aciklama { get; set; }
    public string? Konum { get; set; }
    public int Oncelik { get; set; }
}

public class DestekOlusturSonuc
{
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
}

public class DestekOzetiM
{
    public int Id { get; set; }
    public string TalepNo { get; set; } = "";
    public int Tip { get; set; }
    public string Baslik { get; set; } = "";
    public DateTime Tarih { get; set; }
    public int Durum { get; set; }
    public string DurumMetni { get; set; } = "";
    public string OncelikMetni { get; set; } = "";
    public string? AtananAd { get; set; }
    public string? CozumNotu { get; set; }
}

// ── PDKS ───────────────────────────────────────────
public class VurusSonucuM
{
    public string? Mesaj { get; set; }
}

public class BugunDurumuM
{
    public string? VardiyaAdi { get; set; }
    public TimeSpan? VardiyaBaslangic { get; set; }
    public TimeSpan? VardiyaBitis { get; set; }
    public DateTime? GirisZamani { get; set; }
    public DateTime? CikisZamani { get; set; }
    public int GecDakika { get; set; }
    public decimal CalismaSaati { get; set; }
    public bool AcikGeceKaydi { get; set; }
}

public class AylikPdksOzetiM
{
    public int CalisilanGun { get; set; }
    public decimal ToplamCalismaSaati { get; set; }
    public int GecGun { get; set; }
    public List<PdksGunSatiriM> Gunler { get; set; } = new();
}

public class PdksGunSatiriM
{
    public DateTime Tarih { get; set; }
    public DateTime? GirisZamani { get; set; }
    public DateTime? CikisZamani { get; set; }
    public decimal CalismaSaati { get; set; }
    public int GecDakika { get; set; }
}

// ── Bu uygulamanın ekranlarının çağırmadığı ortak servis uçları ──
public class PanoOzeti { }
public class SayfaliSonuc<T> { }
public class Bildirim { }
public class CagriYoklama { }
public class CagriUstlenYanit { }
public class SayimDonma { }
public class KimlikSonuc { }
public class SayimOlusturGovde { }
public class OkutmaSonuc { }
public class OkutmaGovde { }
public class SatirYazGovde { }
public class CikisListesi { }
public class HazirlikKalemi { }
public class SecilebilirLot { }
public class LotSecSonucuM { }
public class LotSecGovde { }
public class HazirlikSonucu { }
public class YuklemeKontroluM { }
public class SonKontrolGovde { }

public class IrsaliyeKesGovde
{
    public int DispatchListId { get; set; }
    public bool AutoConfirm { get; set; }
}
