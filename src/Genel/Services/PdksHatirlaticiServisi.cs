using Plugin.LocalNotification;

namespace CYRIVIA.Mobile.Genel.Services;

/// <summary>PDKS vuruş hatırlatıcılarını vardiya saatlerine göre cihaz içi (lokal) bildirim olarak
/// planlar: vardiya başlangıcından/bitişinden 15 dk sonra, o vuruş henüz yapılmamışsa. Vuruş
/// yapıldıysa ya da hedef zaman geçtiyse ilgili bildirim iptal edilir. <see cref="TumunuIptalEt"/>
/// iki bildirimi de kaldırır.</summary>
public sealed class PdksHatirlaticiServisi
{
    private const int GirisGecikmeDk = 15;
    private const int CikisGecikmeDk = 15;

    /// <summary>
    /// Fixed ids let Iptal and TumunuIptalEt reach reminders set by an earlier call.
    /// </summary>
    private const int GirisBildirimId = 9101;
    private const int CikisBildirimId = 9102;

    /// <summary><paramref name="vardiyaBaslangic"/>/<paramref name="vardiyaBitis"/>: bugünün vardiya
    /// saatleri. <paramref name="girisZamani"/>: giriş vuruşu yapıldıysa zamanı, yoksa <c>null</c>.
    /// <paramref name="cikisYapildi"/>: çıkış vuruşu yapıldı mı.</summary>
    public async Task PlanlaAsync(TimeSpan? vardiyaBaslangic, TimeSpan? vardiyaBitis,
        DateTime? girisZamani, bool cikisYapildi)
    {
        // Without notification permission nothing is scheduled or cancelled, so reminders set
        // earlier stay in place.
        if (!await IzinVarMiAsync()) return;
        DateTime bugun = DateTime.Today;

        if (girisZamani is null && vardiyaBaslangic is not null)
        {
            TimeSpan baslangic = vardiyaBaslangic.Value;
            // Example: a shift starting 08:00 gets a reminder at 08:15 today.
            DateTime hedef = bugun.Add(baslangic).AddMinutes(GirisGecikmeDk);
            // A target already in the past is cancelled rather than shown.
            if (hedef > DateTime.Now)
            {
                await KurAsync(GirisBildirimId, "Giriş vuruşu yapılmadı",
                    $"Vardiyanız {baslangic:hh\\:mm}'de başladı. Uygulamadan GİRİŞ vuruşu yapmayı unutmayın.", hedef);
            }
            else Iptal(GirisBildirimId);
        }
        else
        {
            Iptal(GirisBildirimId);
        }

        // The exit reminder is set only after a clock-in and before a clock-out.
        if (girisZamani is not null && !cikisYapildi && vardiyaBitis is not null)
        {
            TimeSpan bitis = vardiyaBitis.Value;
            // The exit time is anchored to the clock-in date rather than today. Example: shift
            // 22:00–06:00, clock-in on day D, so the reminder is at 06:15 on D+1 even when this
            // runs after midnight.
            DateTime hedef = girisZamani.Value.Date.Add(bitis);
            if (vardiyaBaslangic is not null)
            {
                // Gece vardiyası: bitiş başlangıçtan önce ya da eşitse çıkış ertesi gündür.
                TimeSpan baslangic = vardiyaBaslangic.Value;
                if (bitis <= baslangic) hedef = hedef.AddDays(1);
            }
            hedef = hedef.AddMinutes(CikisGecikmeDk);
            if (hedef > DateTime.Now)
            {
                await KurAsync(CikisBildirimId, "Çıkış vuruşu yapılmadı",
                    $"Vardiyanız {bitis:hh\\:mm}'de bitti. Uygulamadan ÇIKIŞ vuruşu yapmayı unutmayın.", hedef);
            }
            else Iptal(CikisBildirimId);
        }
        else Iptal(CikisBildirimId);
    }

    public void TumunuIptalEt()
    {
        Iptal(GirisBildirimId);
        Iptal(CikisBildirimId);
    }

    private static async Task<bool> IzinVarMiAsync()
    {
        try
        {
            return await LocalNotificationCenter.Current.AreNotificationsEnabled()
                || await LocalNotificationCenter.Current.RequestNotificationPermission();
        }
        catch
        {
            return false;
        }
    }

    private static async Task KurAsync(int id, string baslik, string govde, DateTime an)
    {
        try
        {
            await LocalNotificationCenter.Current.Show(new NotificationRequest
            {
                NotificationId = id,
                Title = baslik,
                Description = govde,
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = an,
                    NotifyAutoCancelTime = an.AddHours(2),
                },
            });
        }
        catch
        {
            // Bildirim kurulamazsa sessizce geç.
        }
    }

    private static void Iptal(int id)
    {
        try { LocalNotificationCenter.Current.Cancel(id); }
        catch { }
    }
}
