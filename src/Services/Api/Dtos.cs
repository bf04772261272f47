/*
 * Plain data-holder classes for stock rows, location records, counts with their lines and scan
 * logs, and delivery-note results; none has methods or validation. Non-nullable strings mostly
 * start as "" and lists start empty, so an instance with nothing assigned reads as empty rather
 * than null. Nullable members separate "no value" from zero or empty. Nothing here keeps related
 * members, such as a count and its list, consistent with each other.
 */
namespace CYRIVIA.Mobile.Services.Api;

// ── Stok (mal kabul rafı) ───────────────────────────
public class StokSatiri
{
    public int LotId { get; set; }
    public string UrunAdi { get; set; } = "";
    public string UrunKodu { get; set; } = "";
    public string LotNo { get; set; } = "";
    public string BirimKodu { get; set; } = "";
    public decimal Miktar { get; set; }
    public decimal KullanilabilirMiktar { get; set; }
    public int DepoId { get; set; }
    public string DepoAdi { get; set; } = "";
    public int? LokasyonId { get; set; }
    /// <summary>
    /// Unlike the other strings in this class it has no initializer, so it stays null until
    /// assigned despite its non-nullable type; callers should check it the same way as LokasyonId
    /// above.
    /// </summary>
    public string LokasyonKodu { get; set; }
    public string KaliteDurumu { get; set; } = "";
    public DateTime? UretimTarihi { get; set; }
    public DateTime? Skt { get; set; }
    /// <summary>
    /// Nullable, so "no value" stays distinct from a real 0.
    /// </summary>
    public int? KalanGun { get; set; }
    public int? UrunRafOmruGun { get; set; }
    public int? UrunMinKabulGun { get; set; }
    public int? KategoriRafOmruGun { get; set; }
}

// ── Raf Taşıma / Lokasyon Künyesi ──────────────────
public class LokasyonKunyesi
{
    public int Id { get; set; }
    public string Kod { get; set; } = "";
    public string DepoAdi { get; set; } = "";
    /// <summary>
    /// Tip and Bolge may be null, while Kod and DepoAdi start as "".
    /// </summary>
    public string? Tip { get; set; }
    public string? Bolge { get; set; }
    public int DepoId { get; set; }
}

public class KrokiDepo
{
    public int Id { get; set; }
    public string Ad { get; set; } = "";
    public int LokasyonSayisi { get; set; }
}

public class RafTasimaYanit
{
    public bool Basarili { get; set; }
    public string Mesaj { get; set; } = "";
    public int? YeniLokasyonId { get; set; }
}

// ── Sayım ──────────────────────────────────────────
public class SayimOzeti
{
    public int Id { get; set; }
    public string SayimNo { get; set; } = "";
    /// <summary>
    /// A non-nullable DateTime holds DateTime.MinValue until set, so an unassigned date cannot be
    /// told apart by a null check.
    /// </summary>
    public DateTime Tarih { get; set; }
    /// <summary>
    /// The numeric Durum and the text DurumMetni are separate members, and nothing here derives one
    /// from the other.
    /// </summary>
    public int Durum { get; set; }
    public string DurumMetni { get; set; } = "";
    public int WarehouseId { get; set; }
    public string DepoAdi { get; set; } = "";
    public int ToplamSatir { get; set; }
    public int SayilanSatir { get; set; }
    public int SayimModu { get; set; }
    public int Kapsam { get; set; }
    public int? WarehouseLocationId { get; set; }
    public string? LokasyonKodu { get; set; }
}

public class SayimSatiri
{
    public int Id { get; set; }
    public int StockCountId { get; set; }
    public int ProductId { get; set; }
    public string UrunKodu { get; set; } = "";
    public string UrunAdi { get; set; } = "";
    public string? LotNo { get; set; }
    public string BirimKodu { get; set; } = "";
    /// <summary>
    /// SistemMiktari and Fark are nullable, so a missing value is distinct from a real zero;
    /// SayilanMiktar is not nullable and starts at 0.
    /// </summary>
    public decimal? SistemMiktari { get; set; }
    public decimal SayilanMiktar { get; set; }
    public decimal? Fark { get; set; }
    /// <summary>
    /// Defaults to 1 rather than 0, so a line with nothing assigned holds one per package;
    /// PaletKoli below has no initializer and starts at 0.
    /// </summary>
    public decimal KoliIci { get; set; } = 1;
    public DateTime? SktTarihi { get; set; }

    public string? GorselUrl { get; set; }
    public string? Gtin { get; set; }

    public int? WarehouseLocationId { get; set; }
    public string? LokasyonKodu { get; set; }

    public decimal PaletKoli { get; set; }
}

public class AmbalajSecenegi
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public string Kod { get; set; } = "";
    public string Ad { get; set; } = "";
    public decimal KoliIci { get; set; }
    public decimal PaletKoli { get; set; }
    public bool Varsayilan { get; set; }
}

public class OkutmaKaydi
{
    public DateTime Zaman { get; set; }
    public string UrunKodu { get; set; } = "";
    public string UrunAdi { get; set; } = "";
    public decimal Delta { get; set; }
    public string? Etiket { get; set; }
    public string? SayanKisi { get; set; }
    public string? GorselUrl { get; set; }
    public string? Gtin { get; set; }
    public string? LokasyonKodu { get; set; }
}

public class OkutmaGunlugu
{
    public int ToplamOkutma { get; set; }
    public decimal NetToplam { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new instance can be enumerated without a null check.
    /// </summary>
    public List<OkutmaKaydi> Kayitlar { get; set; } = new();

    /// <summary>
    /// Like other non-nullable dates here, it is DateTime.MinValue when not set.
    /// </summary>
    public DateTime SunucuZamani { get; set; }
}

public class IrsaliyeOzetiM
{
    public int Id { get; set; }
    public string DeliveryNoteNumber { get; set; } = "";
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = "";
    public int LineCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public bool Confirmed { get; set; }
    public string? ConfirmError { get; set; }
}

public class IrsaliyeKesimSonucuM
{
    /// <summary>
    /// These counts are independent; nothing ties CreatedCount to Notes.Count, or ConfirmedCount
    /// plus FailedCount to either.
    /// </summary>
    public int CreatedCount { get; set; }
    public List<IrsaliyeOzetiM> Notes { get; set; } = new();
    public int ConfirmedCount { get; set; }
    public int FailedCount { get; set; }
    public List<string> Warnings { get; set; } = new();
    /// <summary>
    /// Starts empty like Warnings, so a new instance can be enumerated without a null check.
    /// </summary>
    public List<string> SkippedNoAddress { get; set; } = new();
    /// <summary>
    /// The status is kept both as text and as a number, and nothing here keeps the two in
    /// agreement.
    /// </summary>
    public string DispatchStatus { get; set; } = "";
    public int DispatchStatusValue { get; set; }
}

public class CikisIrsaliyeOzeti
{
    public int Id { get; set; }
    public string IrsaliyeNo { get; set; } = "";
    public DateTime Tarih { get; set; }
    public int MusteriId { get; set; }
    public string MusteriAdi { get; set; } = "";
    public string? SubeAdi { get; set; }
    public int RotaSirasi { get; set; }
    public int Durum { get; set; }
    public string DurumMetni { get; set; } = "";
    public int KalemSayisi { get; set; }
    public decimal ToplamMiktar { get; set; }
    public bool EIrsaliyeVar { get; set; }
    public string PdfUrl { get; set; } = "";
    /// <summary>
    /// Defaults to "—" rather than "", so a new instance shows a dash for this status text.
    /// </summary>
    public string EIrsaliyeDurumMetni { get; set; } = "—";
    /// <summary>
    /// Nullable, unlike PdfUrl, which starts as "", so check this one for null before use.
    /// </summary>
    public string? EIrsaliyePdfUrl { get; set; }
}
