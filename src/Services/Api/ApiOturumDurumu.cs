namespace CYRIVIA.Mobile.Services.Api;

/// <summary>Mobil API oturumunun durumu. <see cref="Baslamadi"/>: henüz denenmedi.</summary>
public enum ApiOturumDurumu
{
    /// <summary>
    /// Being 0, Baslamadi is also the default value of this enum.
    /// </summary>
    Baslamadi = 0,
    Suruyor = 1,
    Acik = 2,
    Gereksiz = 3,
    AgYok = 4,
    KimlikGecersiz = 5,
    ParolaSifirlamaGerekli = 6,
    HesapKilitli = 7,
    SunucuMesgul = 8,
    YetkiYok = 9,
}
