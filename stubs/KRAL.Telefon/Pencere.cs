// Phone stand-in: the dispatcher, the window and its handler, and the answers to alerts, prompts and
// action sheets, around the real MauiProgram.CreateMauiApp(). No platform renders anything here.
using System.Reflection;
using CYRIVIA.Mobile.Genel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace KRAL.Telefon;

/// <summary>Runs work at once on the calling thread; delayed work and timers on the thread pool.</summary>
public sealed class TelefonDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;
    public IDispatcher? GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Zamanlayici();

    private sealed class Zamanlayici : IDispatcherTimer
    {
        private Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start() => _timer = new Timer(_ =>
        {
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>What the phone's user answers to a dialog. Set by the program (typed input) or a test.</summary>
public interface IKullanici
{
    Task<bool> UyariAsync(AlertArguments a);
    Task<string?> SecimAsync(ActionSheetArguments a);
    Task<string?> SoruAsync(PromptArguments a);
}

/// <summary>The app's services, plus the dialog answers that MAUI asks the window handler for.</summary>
public sealed class TelefonServisleri(IServiceProvider ic, Func<IKullanici> kullanici) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => ic.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>((_, a) => kullanici().UyariAsync(a)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string?>>((_, a) => kullanici().SecimAsync(a)),
        "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string?>>((_, a) => kullanici().SoruAsync(a)),
        _ => (ic as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"{serviceType} ({serviceKey}) yok");
}

public sealed class PencereIsleyici() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, PencereIsleyici>())
{
    protected override object CreatePlatformElement() => new();
}

public static class Telefon
{
    public static IKullanici? Kullanici { get; set; }
    public static MauiApp? Uygulama { get; private set; }
    public static Window? Pencere { get; private set; }

    /// <summary>Installs the phone (Essentials kept in <paramref name="depoYolu"/>, dispatcher), builds the
    /// real app and opens its window on the first page of AppShell.</summary>
    public static Window Baslat(string depoYolu, string sunucuAdresi)
    {
        // The phone is set to Turkish, as its users are (the program and the tests alike).
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("tr-TR");
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
        Essentials.Kur(depoYolu);
        DispatcherProvider.SetCurrent(new TelefonDispatcher());
        CYRIVIA.Mobile.Services.Api.CyriviaApiClient.ApiAdresiAyarla(sunucuAdresi);

        Uygulama = MauiProgram.CreateMauiApp();
        var app = (Application)Uygulama.Services.GetRequiredService<IApplication>();
        var servisler = new TelefonServisleri(Uygulama.Services, () => Kullanici ?? throw new InvalidOperationException("Kullanıcı yok"));
        var baglam = new MauiContext(servisler);
        var pencere = (Window)((IApplication)app).CreateWindow(null);
        var isleyici = new PencereIsleyici();
        isleyici.SetMauiContext(baglam);
        pencere.Handler = isleyici;
        Pencere = pencere;
        if (pencere.Page is Shell shell)
            shell.CurrentItem ??= shell.Items[0];
        ((IWindow)pencere).Activated();
        // Dialogs: the window's alert manager subscribes when its page gets a handler, which no page gets here,
        // and a page hands a dialog on only once it is "platform enabled"; both are done by hand.
        var yonetici = typeof(Window).GetProperty("AlertManager", Ozel)!.GetValue(pencere)!;
        yonetici.GetType().GetMethod("Subscribe")!.Invoke(yonetici, null);
        Etkinlestir(pencere.Page!);
        return pencere;
    }

    private const BindingFlags Ozel = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>Marks a page as shown on the platform, so its DisplayAlert/ActionSheet/Prompt reach the user.</summary>
    public static void Etkinlestir(Page sayfa) =>
        typeof(VisualElement).GetProperty("IsPlatformEnabled", Ozel)!.SetValue(sayfa, true);
}
