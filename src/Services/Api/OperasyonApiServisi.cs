/*
 * Wraps the operations screens' web API calls (lookups, purchase requisitions, support requests,
 * attendance, notifications, incoming calls, warehouse stock, map and counts, dispatch lists and
 * delivery notes) as one-line methods over the injected CyriviaApiClient. Each read builds a
 * relative path, adds query pairs through CyriviaApiClient.SorguEkle where needed, and hands it to
 * GetAsync. Writes go through PostAsync or PutAsync with a body and an islemAnahtari, which the
 * caller either passes in or the method gets from Api.YeniIslemAnahtari. The class holds no state
 * besides the client and never awaits, so results, errors and cancellation come straight from the
 * client's returned task.
 */
namespace CYRIVIA.Mobile.Services.Api;

/// <summary>
/// Operasyon uygulamalarının (satınalma, depo, PDKS...) kullandığı web API çağrıları.
/// Uçlar /api/v1/... altındadır.
/// </summary>
public class OperasyonApiServisi(CyriviaApiClient api)
{
    /// <summary>
    /// Prefix used only by the interpolated paths; many paths spell "api/v1" out as literals, so
    /// changing this constant alone moves only some endpoints.
    /// </summary>
    private const string Kok = "api/v1";

    /// <summary>Çerçevedeki HTTP istemcisi — sayfalar özel uçları doğrudan çağırabilsin diye açık.</summary>
    public CyriviaApiClient Api { get; } = api;

    /// <summary>Barkod çözümler. <paramref name="kapsam"/> isteğe bağlı kapsam filtresidir.</summary>
    public Task<ApiSonuc<BarkodCozumu>> BarkodAsync(string kod, int? kapsam = null,
        CancellationToken ct = default)
        => Api.GetAsync<BarkodCozumu>(
            CyriviaApiClient.SorguEkle($"api/v1/lookups/barcode/{Uri.EscapeDataString(kod)}", ("scope", kapsam)), ct);

    /// <summary>Ürün ara — kapsam filtreli.</summary>
    public Task<ApiSonuc<List<BarkodCozumu>>> UrunAraAsync(string arama, int limit = 30,
        int? kapsam = null, CancellationToken ct = default)
        => Api.GetAsync<List<BarkodCozumu>>(
            CyriviaApiClient.SorguEkle("api/v1/lookups/products/search",
                ("q", arama), ("limit", limit), ("scope", kapsam)), ct);

    /// <summary>
    /// Warehouse list for pickers; no query and no paging, so the whole list comes back in one
    /// response.
    /// </summary>
    public Task<ApiSonuc<List<DepoOzet>>> DepolarAsync(CancellationToken ct = default)
        => Api.GetAsync<List<DepoOzet>>("api/v1/lookups/warehouses", ct);

    /// <summary>
    /// The optional warehouse id is sent under the query name warehouseId; the query names in this
    /// class are exactly what the server receives, so renaming a tuple's first element changes the
    /// request.
    /// </summary>
    public Task<ApiSonuc<List<LokasyonOzet>>> LokasyonlarAsync(int? depoId = null, CancellationToken ct = default)
        => Api.GetAsync<List<LokasyonOzet>>(
            CyriviaApiClient.SorguEkle("api/v1/lookups/locations", ("warehouseId", depoId)), ct);

    /// <summary>
    /// The code goes in a path segment, so EscapeDataString is required: a code like "A/1" is sent
    /// as "A%2F1" and stays one segment instead of splitting the route.
    /// </summary>
    public Task<ApiSonuc<LokasyonOzet>> LokasyonKoduAsync(string kod, CancellationToken ct = default)
        => Api.GetAsync<LokasyonOzet>($"api/v1/lookups/locations/by-code/{Uri.EscapeDataString(kod)}", ct);

    /// <summary>
    /// Unit list lookup, fetched whole with no filter.
    /// </summary>
    public Task<ApiSonuc<List<BirimOzet>>> BirimlerAsync(CancellationToken ct = default)
        => Api.GetAsync<List<BirimOzet>>("api/v1/lookups/units", ct);

    /// <summary>
    /// Paging is offset-based: skip 40 with take 20 asks for the third page of 20 items. The
    /// notification list further down uses 1-based page numbers instead.
    /// </summary>
    public Task<ApiSonuc<List<TalepOzetiM>>> TaleplerimAsync(int skip = 0, int take = 20,
        CancellationToken ct = default)
        => Api.GetAsync<List<TalepOzetiM>>(
            CyriviaApiClient.SorguEkle("api/v1/purchase/requisitions/mine", ("skip", skip), ("take", take)), ct);

    /// <summary>
    /// Numeric ids are interpolated directly because integers need no escaping in a path.
    /// </summary>
    public Task<ApiSonuc<TalepDetayM>> TalepDetayAsync(int id, CancellationToken ct = default)
        => Api.GetAsync<TalepDetayM>($"{Kok}/purchase/requisitions/{id}", ct);

    /// <summary>
    /// The caller supplies islemAnahtari here, so the screen controls which key goes with the
    /// request, for example the same one when it sends the same creation again.
    /// </summary>
    public Task<ApiSonuc<TalepOlusturSonuc>> TalepOlusturAsync(TalepOlusturGovde govde,
        string islemAnahtari, CancellationToken ct = default)
        => Api.PostAsync<TalepOlusturSonuc>("api/v1/purchase/requisitions", govde, islemAnahtari, ct);

    /// <summary>
    /// Submits an existing requisition with no body; the key comes from Api.YeniIslemAnahtari on
    /// every call.
    /// </summary>
    public Task<ApiSonuc<object>> TalepGonderAsync(int id, CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/purchase/requisitions/{id}/submit", null, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Lists the quotations attached to one requisition; the id is the requisition's, not a
    /// quotation's.
    /// </summary>
    public Task<ApiSonuc<List<TeklifOzetM>>> TalepTeklifleriAsync(int talepId, CancellationToken ct = default)
        => Api.GetAsync<List<TeklifOzetM>>($"{Kok}/purchase/requisitions/{talepId}/quotations", ct);

    /// <summary>
    /// Rating is addressed by quotation id, so pass an id taken from the TalepTeklifleriAsync
    /// results, not the requisition id.
    /// </summary>
    public Task<ApiSonuc<object>> TeklifPuanlaAsync(int teklifId, TeklifPuanlaGovde govde,
        CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/purchase/quotations/{teklifId}/rate", govde,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Update reuses the creation body type TalepOlusturGovde but sends it with PUT to the
    /// requisition's own path, and it gets its key from the client instead of the caller.
    /// </summary>
    public Task<ApiSonuc<object>> TalepGuncelleAsync(int id, TalepOlusturGovde govde, CancellationToken ct = default)
        => Api.PutAsync<object>($"{Kok}/purchase/requisitions/{id}", govde, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// DELETE takes no body and no key argument, unlike the other writes in this class.
    /// </summary>
    public Task<ApiSonuc<object>> TalepSilAsync(int id, CancellationToken ct = default)
        => Api.DeleteAsync<object>($"{Kok}/purchase/requisitions/{id}", ct);

    /// <summary>
    /// Supplier search with a default cap of 10 results, sent as q and limit.
    /// </summary>
    public Task<ApiSonuc<List<TedarikciOzetM>>> TedarikciAraAsync(string q, int limit = 10,
        CancellationToken ct = default)
        => Api.GetAsync<List<TedarikciOzetM>>(
            CyriviaApiClient.SorguEkle("api/v1/purchase/suppliers/search", ("q", q), ("limit", limit)), ct);

    /// <summary>
    /// Contacts are read per supplier id in the path.
    /// </summary>
    public Task<ApiSonuc<List<IrtibatM>>> TedarikciIrtibatlarAsync(int supplierId,
        CancellationToken ct = default)
        => Api.GetAsync<List<IrtibatM>>($"{Kok}/purchase/suppliers/{supplierId}/contacts", ct);

    /// <summary>
    /// Unlike the other optional filters, nulls are replaced before the query is built: productId
    /// null becomes 0 and q null becomes "", so both parameters are always passed to SorguEkle. A
    /// call with no product and text "vida" passes productId 0 and q "vida".
    /// </summary>
    public Task<ApiSonuc<TalepGecmisM>> TalepGecmisAsync(int? productId, string q,
        CancellationToken ct = default)
        => Api.GetAsync<TalepGecmisM>(
            CyriviaApiClient.SorguEkle("api/v1/purchase/requisitions/history",
                ("productId", productId ?? 0), ("q", q ?? "")), ct);

    /// <summary>
    /// The body is an anonymous object whose only property is named url; its name is what the
    /// serializer writes, so renaming the parameter changes the request body.
    /// </summary>
    public Task<ApiSonuc<LinkOnizlemeM>> LinkOnizlemeAsync(string url, CancellationToken ct = default)
        => Api.PostAsync<LinkOnizlemeM>("api/v1/purchase/link-preview", new { url },
            Api.YeniIslemAnahtari(), ct);

    /// <summary>Onay bekleyen talepler.</summary>
    public Task<ApiSonuc<List<OnayBekleyenM>>> OnayBekleyenlerAsync(CancellationToken ct = default)
        => Api.GetAsync<List<OnayBekleyenM>>("api/v1/purchase/requisitions/pending", ct);

    /// <summary>
    /// Approval sends no body; the outcome comes back as a DestekIslemSonuc, the same result type
    /// the support actions use.
    /// </summary>
    public Task<ApiSonuc<DestekIslemSonuc>> TalepOnaylaAsync(int id, CancellationToken ct = default)
        => Api.PostAsync<DestekIslemSonuc>($"{Kok}/purchase/requisitions/{id}/approve", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// The rejection text goes in the body as a property named reason, taken from gerekce.
    /// </summary>
    public Task<ApiSonuc<DestekIslemSonuc>> TalepReddetAsync(int id, string gerekce,
        CancellationToken ct = default)
        => Api.PostAsync<DestekIslemSonuc>($"{Kok}/purchase/requisitions/{id}/reject", new { reason = gerekce },
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// As with requisition creation, the caller passes the key for a new support request.
    /// </summary>
    public Task<ApiSonuc<DestekOlusturSonuc>> DestekOlusturAsync(DestekOlusturGovde govde,
        string islemAnahtari, CancellationToken ct = default)
        => Api.PostAsync<DestekOlusturSonuc>("api/v1/support/requests", govde, islemAnahtari, ct);

    /// <summary>
    /// Offset paging with skip and take, the same scheme as the user's own requisition list.
    /// </summary>
    public Task<ApiSonuc<List<DestekOzetiM>>> DestekTaleplerimAsync(int skip = 0, int take = 20,
        CancellationToken ct = default)
        => Api.GetAsync<List<DestekOzetiM>>(
            CyriviaApiClient.SorguEkle("api/v1/support/requests/mine", ("skip", skip), ("take", take)), ct);

    /// <summary>Açık destek talepleri havuzu.</summary>
    public Task<ApiSonuc<List<DestekOzetiM>>> DestekHavuzAsync(CancellationToken ct = default)
        => Api.GetAsync<List<DestekOzetiM>>("api/v1/support/requests/open", ct);

    /// <summary>
    /// Requests assigned to the current user, fetched without paging.
    /// </summary>
    public Task<ApiSonuc<List<DestekOzetiM>>> DestekUstlendiklerimAsync(CancellationToken ct = default)
        => Api.GetAsync<List<DestekOzetiM>>("api/v1/support/requests/assigned", ct);

    /// <summary>
    /// Claim, resolve and close each post to their own sub-path of the request id, each with a key
    /// obtained from the client on that call.
    /// </summary>
    public Task<ApiSonuc<DestekIslemSonuc>> DestekUstlenAsync(int id, CancellationToken ct = default)
        => Api.PostAsync<DestekIslemSonuc>($"{Kok}/support/requests/{id}/claim", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// The resolution note travels in the body as resolutionNote; claim and close send no body.
    /// </summary>
    public Task<ApiSonuc<DestekIslemSonuc>> DestekCozAsync(int id, string cozumNotu,
        CancellationToken ct = default)
        => Api.PostAsync<DestekIslemSonuc>($"{Kok}/support/requests/{id}/resolve",
            new { resolutionNote = cozumNotu }, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Close sends no body, only the path and a key from the client.
    /// </summary>
    public Task<ApiSonuc<DestekIslemSonuc>> DestekKapatAsync(int id, CancellationToken ct = default)
        => Api.PostAsync<DestekIslemSonuc>($"{Kok}/support/requests/{id}/close", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Clock-in sends no body, so the request carries only the path and a key obtained from the
    /// client.
    /// </summary>
    public Task<ApiSonuc<VurusSonucuM>> PdksGirisAsync(CancellationToken ct = default)
        => Api.PostAsync<VurusSonucuM>("api/v1/hr/attendance/clock-in", null, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Clock-out mirrors clock-in on its own path and returns the same VurusSonucuM result type.
    /// </summary>
    public Task<ApiSonuc<VurusSonucuM>> PdksCikisAsync(CancellationToken ct = default)
        => Api.PostAsync<VurusSonucuM>("api/v1/hr/attendance/clock-out", null, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Read-only status for today; no key because it is a GET.
    /// </summary>
    public Task<ApiSonuc<BugunDurumuM>> PdksBugunAsync(CancellationToken ct = default)
        => Api.GetAsync<BugunDurumuM>("api/v1/hr/attendance/today", ct);

    /// <summary>
    /// Year and month go out under the Turkish query names yil and ay, not English ones like most
    /// other queries here.
    /// </summary>
    public Task<ApiSonuc<AylikPdksOzetiM>> PdksOzetAsync(int yil, int ay, CancellationToken ct = default)
        => Api.GetAsync<AylikPdksOzetiM>(
            CyriviaApiClient.SorguEkle("api/v1/hr/attendance/summary", ("yil", yil), ("ay", ay)), ct);

    /// <summary>
    /// The path ends in the Turkish segment ozet, which must match the server route as written.
    /// </summary>
    public Task<ApiSonuc<PanoOzeti>> PanoOzetiAsync(CancellationToken ct = default)
        => Api.GetAsync<PanoOzeti>("api/v1/dashboard/ozet", ct);

    /// <summary>
    /// The flag is sent as yalnizOkunmamis and paging uses page and pageSize, with page starting at
    /// 1 by default; the result is wrapped in SayfaliSonuc rather than a bare list.
    /// </summary>
    public Task<ApiSonuc<SayfaliSonuc<Bildirim>>> BildirimlerAsync(bool yalnizOkunmamis = false,
        int sayfa = 1, int sayfaBoyu = 50, CancellationToken ct = default)
        => Api.GetAsync<SayfaliSonuc<Bildirim>>(
            CyriviaApiClient.SorguEkle("api/v1/notifications", ("yalnizOkunmamis", yalnizOkunmamis),
                ("page", sayfa), ("pageSize", sayfaBoyu)), ct);

    /// <summary>
    /// Marks a single notification read by its id, with no body.
    /// </summary>
    public Task<ApiSonuc<object>> BildirimOkunduAsync(int id, CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/notifications/{id}/read", null, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Marks every notification read in one call; no id and no body.
    /// </summary>
    public Task<ApiSonuc<object>> TumBildirimlerOkunduAsync(CancellationToken ct = default)
        => Api.PostAsync<object>("api/v1/notifications/read-all", null, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Incoming-call check; the optional aktifCagriId is passed to SorguEkle as given, null
    /// included.
    /// </summary>
    public Task<ApiSonuc<CagriYoklama>> CagriYoklaAsync(int? aktifCagriId, CancellationToken ct = default)
        => Api.GetAsync<CagriYoklama>(
            CyriviaApiClient.SorguEkle("api/v1/notifications/calls/incoming", ("aktifCagriId", aktifCagriId)), ct);

    /// <summary>
    /// The claim is addressed by logId in the path and returns a CagriUstlenYanit.
    /// </summary>
    public Task<ApiSonuc<CagriUstlenYanit>> CagriUstlenAsync(int logId, CancellationToken ct = default)
        => Api.PostAsync<CagriUstlenYanit>($"{Kok}/notifications/calls/{logId}/claim", null,
            Api.YeniIslemAnahtari(), ct);

    // ---- DEPO: stok sorgusu ----
    public Task<ApiSonuc<List<StokSatiri>>> StokAraAsync(string arama, bool lokasyonAramasi = false,
        int limit = 200, CancellationToken ct = default)
        => Api.GetAsync<List<StokSatiri>>(
            CyriviaApiClient.SorguEkle("api/v1/warehouse/stock", ("q", arama),
                ("lokasyonAramasi", lokasyonAramasi), ("limit", limit)), ct);

    /// <summary>Lokasyon künyesi (raf detayı).</summary>
    public Task<ApiSonuc<LokasyonKunyesi>> LokasyonKunyesiAsync(string kod, int? depoId = null,
        CancellationToken ct = default)
        => Api.GetAsync<LokasyonKunyesi>(
            CyriviaApiClient.SorguEkle($"api/v1/warehouse/locations/{Uri.EscapeDataString(kod)}/detail",
                ("depoId", depoId)), ct);

    // ---- DEPO: kroki ----
    public Task<ApiSonuc<List<KrokiDepo>>> KrokiDepolariAsync(CancellationToken ct = default)
        => Api.GetAsync<List<KrokiDepo>>("api/v1/warehouse/map/warehouses", ct);

    /// <summary>Depo (isteğe bağlı lokasyon) için sayım donması.</summary>
    public Task<ApiSonuc<SayimDonma>> SayimDonmasiAsync(int depoId, int? lokasyonId = null,
        CancellationToken ct = default)
        => Api.GetAsync<SayimDonma>(
            CyriviaApiClient.SorguEkle($"{Kok}/warehouse/map/{depoId}/freeze", ("lokasyonId", lokasyonId)), ct);

    /// <summary>Lot'u başka lokasyona taşır.</summary>
    public Task<ApiSonuc<RafTasimaYanit>> LotTasiAsync(int lotId, int hedefLokasyonId,
        string? aciklama = null, string? islemAnahtari = null, CancellationToken ct = default)
        => Api.PostAsync<RafTasimaYanit>($"{Kok}/warehouse/lots/{lotId}/move",
            new { hedefLokasyonId, aciklama },
            islemAnahtari ?? Api.YeniIslemAnahtari(), ct);

    // ---- DEPO: sayım ----
    public Task<ApiSonuc<List<SayimOzeti>>> SayimlarAsync(int? depoId = null,
        CancellationToken ct = default)
        => Api.GetAsync<List<SayimOzeti>>(
            CyriviaApiClient.SorguEkle("api/v1/stock-counts", ("warehouseId", depoId)), ct);

    /// <summary>
    /// Returns all lines of one count at once, with no paging parameters.
    /// </summary>
    public Task<ApiSonuc<List<SayimSatiri>>> SayimSatirlariAsync(int sayimId, CancellationToken ct = default)
        => Api.GetAsync<List<SayimSatiri>>($"{Kok}/stock-counts/{sayimId}/lines", ct);

    /// <summary>Ürün, lot ve lokasyona göre sayım satırı bulur.</summary>
    public Task<ApiSonuc<SayimSatiri>> SayimSatiriBulAsync(int sayimId, int urunId,
        string? lot, int? lokasyonId, CancellationToken ct = default)
        => Api.GetAsync<SayimSatiri>(
            CyriviaApiClient.SorguEkle($"{Kok}/stock-counts/{sayimId}/lines/lookup",
                ("productId", urunId), ("lot", lot), ("locationId", lokasyonId)), ct);

    /// <summary>
    /// Reads the scan entries recorded for a count, as a single OkutmaGunlugu object.
    /// </summary>
    public Task<ApiSonuc<OkutmaGunlugu>> OkutmaGunluguAsync(int sayimId, CancellationToken ct = default)
        => Api.GetAsync<OkutmaGunlugu>($"{Kok}/stock-counts/{sayimId}/entries", ct);

    /// <summary>Verilen ürünler için ambalaj seçenekleri.</summary>
    public Task<ApiSonuc<List<AmbalajSecenegi>>> AmbalajSecenekleriAsync(
        IEnumerable<int> urunIdleri, CancellationToken ct = default)
        => Api.GetAsync<List<AmbalajSecenegi>>(
            CyriviaApiClient.SorguEkle("api/v1/stock-counts/package-options",
                ("productIds", string.Join(",", urunIdleri))), ct);

    /// <summary>
    /// Creating a count returns a KimlikSonuc; the key comes from the client rather than the
    /// caller.
    /// </summary>
    public Task<ApiSonuc<KimlikSonuc>> SayimOlusturAsync(SayimOlusturGovde govde, CancellationToken ct = default)
        => Api.PostAsync<KimlikSonuc>("api/v1/stock-counts", govde, Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Scans post a body under a caller-supplied key, so the screen decides which key each scan
    /// carries.
    /// </summary>
    public Task<ApiSonuc<OkutmaSonuc>> OkutAsync(int sayimId, OkutmaGovde govde, string islemAnahtari,
        CancellationToken ct = default)
        => Api.PostAsync<OkutmaSonuc>($"{Kok}/stock-counts/{sayimId}/scan", govde, islemAnahtari, ct);

    /// <summary>
    /// Writing a line uses PUT on the lines collection path, with no line id in the URL, and
    /// returns the same OkutmaSonuc type as a scan; the key is again the caller's.
    /// </summary>
    public Task<ApiSonuc<OkutmaSonuc>> SayimSatiriYazAsync(int sayimId, SatirYazGovde govde, string islemAnahtari,
        CancellationToken ct = default)
        => Api.PutAsync<OkutmaSonuc>($"{Kok}/stock-counts/{sayimId}/lines", govde, islemAnahtari, ct);

    /// <summary>
    /// Completion posts with no body; reopening uses the sibling reopen path.
    /// </summary>
    public Task<ApiSonuc<object>> SayimTamamlaAsync(int sayimId, CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/stock-counts/{sayimId}/complete", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>Sayımı yeniden açar.</summary>
    public Task<ApiSonuc<object>> SayimYenidenAcAsync(int sayimId, CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/stock-counts/{sayimId}/reopen", null,
            Api.YeniIslemAnahtari(), ct);

    // ---- Çıkış listesi hazırlama ----
    /// <summary>Çıkış listeleri; depoId ve durumlar ile süzülebilir.</summary>
    public Task<ApiSonuc<List<CikisListesi>>> CikisListeleriAsync(int? depoId = null,
        string? durumlar = null, CancellationToken ct = default)
        => Api.GetAsync<List<CikisListesi>>(
            CyriviaApiClient.SorguEkle("api/v1/dispatch-lists", ("warehouseId", depoId),
                ("durumlar", durumlar)), ct);

    /// <summary>
    /// Items of a dispatch list; lot choices and per-item actions hang off each item's kalemId
    /// under this path.
    /// </summary>
    public Task<ApiSonuc<List<HazirlikKalemi>>> HazirlikKalemleriAsync(int listeId,
        CancellationToken ct = default)
        => Api.GetAsync<List<HazirlikKalemi>>($"{Kok}/dispatch-lists/{listeId}/items", ct);

    /// <summary>Kalem için seçilebilir lot'lar.</summary>
    public Task<ApiSonuc<List<SecilebilirLot>>> HazirlikLotlariAsync(int listeId, int kalemId,
        CancellationToken ct = default)
        => Api.GetAsync<List<SecilebilirLot>>(
            $"{Kok}/dispatch-lists/{listeId}/items/{kalemId}/lots", ct);

    /// <summary>Kalem için lot seçimi.</summary>
    public Task<ApiSonuc<LotSecSonucuM>> LotSecAsync(int listeId, int kalemId,
        LotSecGovde govde, CancellationToken ct = default)
        => Api.PutAsync<LotSecSonucuM>($"{Kok}/dispatch-lists/{listeId}/items/{kalemId}/lot", govde,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>Kalemi hazırlandı olarak işaretler.</summary>
    public Task<ApiSonuc<object>> KalemHazirlandiAsync(int listeId, int kalemId, CancellationToken ct = default)
        => Api.PostAsync<object>($"{Kok}/dispatch-lists/{listeId}/items/{kalemId}/prepared", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Starting preparation returns a HazirlikSonucu, the same type the complete call returns.
    /// </summary>
    public Task<ApiSonuc<HazirlikSonucu>> HazirlikBaslatAsync(int listeId, CancellationToken ct = default)
        => Api.PostAsync<HazirlikSonucu>($"{Kok}/dispatch-lists/{listeId}/start", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>
    /// Completes preparation for the whole list; per-item progress goes through the prepared
    /// sub-path instead.
    /// </summary>
    public Task<ApiSonuc<HazirlikSonucu>> HazirlikTamamlaAsync(int listeId, CancellationToken ct = default)
        => Api.PostAsync<HazirlikSonucu>($"{Kok}/dispatch-lists/{listeId}/complete", null,
            Api.YeniIslemAnahtari(), ct);

    /// <summary>Yükleme kontrolü.</summary>
    public Task<ApiSonuc<YuklemeKontroluM>> YuklemeKontroluAsync(int listeId,
        CancellationToken ct = default)
        => Api.GetAsync<YuklemeKontroluM>($"{Kok}/dispatch-lists/{listeId}/load-check", ct);

    /// <summary>Son yükleme kontrolünü kaydeder.</summary>
    public Task<ApiSonuc<YuklemeKontroluM>> SonKontrolKaydetAsync(int listeId,
        SonKontrolGovde govde, string islemAnahtari, CancellationToken ct = default)
        => Api.PostAsync<YuklemeKontroluM>($"{Kok}/dispatch-lists/{listeId}/load-check", govde,
            islemAnahtari, ct);

    /// <summary>İrsaliye keser; <paramref name="otomatikOnay"/> AutoConfirm olarak gönderilir.</summary>
    public Task<ApiSonuc<IrsaliyeKesimSonucuM>> IrsaliyeKesAsync(int listeId, bool otomatikOnay,
        string islemAnahtari, CancellationToken ct = default)
        => Api.PostAsync<IrsaliyeKesimSonucuM>($"{Kok}/dispatch-lists/{listeId}/delivery-notes",
            new IrsaliyeKesGovde { DispatchListId = listeId, AutoConfirm = otomatikOnay },
            islemAnahtari, ct);

    /// <summary>İrsaliye onayını tamamlar.</summary>
    public Task<ApiSonuc<IrsaliyeKesimSonucuM>> IrsaliyeOnaylariTamamlaAsync(int listeId,
        CancellationToken ct = default)
        => Api.PostAsync<IrsaliyeKesimSonucuM>($"{Kok}/dispatch-lists/{listeId}/delivery-notes/confirm",
            null, Api.YeniIslemAnahtari(), ct);

    /// <summary>Çıkış listesinin irsaliyeleri.</summary>
    public Task<ApiSonuc<List<CikisIrsaliyeOzeti>>> CikisIrsaliyeleriAsync(int listeId,
        CancellationToken ct = default)
        => Api.GetAsync<List<CikisIrsaliyeOzeti>>($"{Kok}/dispatch-lists/{listeId}/delivery-notes", ct);

    /// <summary>
    /// PDFs come back as raw bytes from BaytIndirAsync instead of an ApiSonuc, so there is no
    /// ApiSonuc to check for failure; what a failed download looks like depends on that client
    /// method.
    /// </summary>
    public Task<byte[]> IrsaliyePdfAsync(int irsaliyeId, CancellationToken ct = default)
        => Api.BaytIndirAsync($"{Kok}/delivery-notes/{irsaliyeId}/pdf", ct);

    /// <summary>e-İrsaliye PDF'i.</summary>
    public Task<byte[]> EIrsaliyePdfAsync(int irsaliyeId, CancellationToken ct = default)
        => Api.BaytIndirAsync($"{Kok}/delivery-notes/{irsaliyeId}/edispatch-pdf", ct);

    /// <summary>Yükleme listesi PDF'i.</summary>
    public Task<byte[]> YuklemeListesiPdfAsync(int listeId, CancellationToken ct = default)
        => Api.BaytIndirAsync($"{Kok}/dispatch-lists/{listeId}/picking-list/pdf", ct);
}
