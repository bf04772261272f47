// Stand-in for Plugin.LocalNotification, which no registry serves here: only the members the app calls.
// It keeps what is scheduled and what is cancelled, so a caller (the phone stand-in, a test) can see it.
namespace Plugin.LocalNotification
{
    /// <summary>
    /// Requests are kept by id and each change is announced as text; nothing reaches the system
    /// tray.
    /// </summary>
    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
        public DateTime? NotifyAutoCancelTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public NotificationRequestSchedule Schedule { get; set; } = new();
    }

    public sealed class LocalNotificationCenter
    {
        public static LocalNotificationCenter Current { get; } = new();

        public bool IzinVar { get; set; } = true;
        public Dictionary<int, NotificationRequest> Planlananlar { get; } = new();
        public List<int> IptalEdilenler { get; } = new();
        public event Action<string>? Degisti;

        public Task<bool> AreNotificationsEnabled() => Task.FromResult(IzinVar);

        /// <summary>
        /// Returns the IzinVar flag without prompting, unlike the plugin, which asks the user.
        /// </summary>
        public Task<bool> RequestNotificationPermission() => Task.FromResult(IzinVar);

        public Task<bool> Show(NotificationRequest request)
        {
            lock (Planlananlar) Planlananlar[request.NotificationId] = request;
            Degisti?.Invoke($"planlandı #{request.NotificationId} {request.Schedule.NotifyTime:dd.MM HH:mm}: {request.Title} — {request.Description}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            lock (Planlananlar)
                foreach (var id in notificationIdList)
                {
                    IptalEdilenler.Add(id);
                    if (Planlananlar.Remove(id)) Degisti?.Invoke($"iptal edildi #{id}");
                }
            return true;
        }
    }
}
