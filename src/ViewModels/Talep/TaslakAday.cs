/*
 * Holds one supplier candidate of a draft line and derives its registered flag, display name and
 * subtitle; only IsPreferred raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRIVIA.Mobile.ViewModels.Talep;

public partial class TaslakAday : ObservableObject
{
    public int? SupplierId { get; set; }

    public int? SupplierContactId { get; set; }

    public string? KayitliAd { get; set; }

    public string? CompanyName { get; set; }

    public string? ContactName { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Null or zero SupplierId counts as unregistered.
    /// </summary>
    public bool Kayitli => SupplierId is > 0;

    /// <summary>
    /// The registered name wins over CompanyName; if both are null, the result is "".
    /// </summary>
    public string DisplayCompany => KayitliAd ?? CompanyName ?? "";

    public string AltBilgi
    {
        get
        {
            var parcalar = new List<string>();
            if (!string.IsNullOrEmpty(ContactName)) parcalar.Add(ContactName);
            if (!string.IsNullOrEmpty(Phone)) parcalar.Add(Phone);
            if (!string.IsNullOrEmpty(Note)) parcalar.Add(Note);
            // Empty parts are skipped and Email is left out, so ContactName "A", no Phone and Note
            // "N" give "A · N".
            return string.Join(" · ", parcalar);
        }
    }

    [ObservableProperty]
    private bool _isPreferred;
}
