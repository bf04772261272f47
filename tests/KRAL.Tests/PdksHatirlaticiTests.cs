using CYRIVIA.Mobile.Genel.Services;
using Plugin.LocalNotification;

namespace KRAL.Tests;

public class PdksHatirlaticiTests
{
    [Fact]
    public async Task GirisHatirlatmasi_GiristeIptal_GeceVardiyasiCikisiErtesiGun()
    {
        var merkez = LocalNotificationCenter.Current;
        var servis = new PdksHatirlaticiServisi();
        TimeSpan simdi = DateTime.Now.TimeOfDay;

        // not clocked in, the start is an hour ahead: entry reminder 15 min after it, no exit reminder
        await servis.PlanlaAsync(simdi + TimeSpan.FromHours(1), simdi + TimeSpan.FromHours(9), null, false);
        Assert.Equal(DateTime.Today.Add(simdi).AddMinutes(75), merkez.Planlananlar[9101].Schedule.NotifyTime);
        Assert.False(merkez.Planlananlar.ContainsKey(9102));

        // the target has passed: nothing to remind
        await servis.PlanlaAsync(simdi - TimeSpan.FromHours(1), simdi + TimeSpan.FromHours(7), null, false);
        Assert.False(merkez.Planlananlar.ContainsKey(9101));

        // night shift 22:00–06:00 clocked in at 22:05: entry reminder cancelled, exit at 06:15 next day
        DateTime giris = DateTime.Today.AddHours(22).AddMinutes(5);
        await servis.PlanlaAsync(new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0), giris, false);
        Assert.False(merkez.Planlananlar.ContainsKey(9101));
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(6).AddMinutes(15), merkez.Planlananlar[9102].Schedule.NotifyTime);

        // clocked out: the exit reminder goes too
        await servis.PlanlaAsync(new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0), giris, true);
        Assert.Empty(merkez.Planlananlar.Keys.Intersect([9101, 9102]));
    }
}
