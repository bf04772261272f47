// Phone stand-in: the phone's screen and the user's finger. Ekran prints the page Shell shows as text and taps,
// types, picks and goes back on it. The program (Program.cs) and the tests use it:
//
//   var ekran = await Ekran.Baslat(depoYolu, sunucuAdresi, new SiraliKullanici("evet"));  // the app, first page shown
//   string metin = ekran.Yaz();              // the page as text; what can be acted on is numbered [N]
//   await ekran.Dokun("Giriş Yap");          // tap a button, tappable label/layout, list item, check box, switch
//   await ekran.Dokun("3");                  //   ... by its number or its visible text (exact, else contained)
//   await ekran.Yaz("Kullanıcı adı", "ali"); // Entry/Editor/SearchBar by number or placeholder
//   await ekran.Sec("Öncelik", "Yüksek");    // Picker by number or title; the item by index (0-based) or text
//   await ekran.Tarih("4", new DateTime(2025, 1, 31));  // DatePicker by number
//   await ekran.Geri();                      // the phone's back button
//   await ekran.Cek();                       // pull the page's list down (RefreshView)
//   ekran.Sayfa                              // the page shown (Appearing sent the first time it shows)
// Each action waits until the app settles: the command's task, then the screen unchanged for 300 ms with no busy
// indicator and no request to the server under way (at most 10 s, dialogs waiting for an answer not counted).
// Dialogs (DisplayAlert/ActionSheet/Prompt) go to the IKullanici: SiraliKullanici answers from a queue (an alert:
// "evet" or the button's text; an action sheet: the item's number or text; a prompt: the text) and keeps what was
// shown in Gosterilenler.
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Internals;

namespace KRAL.Telefon;

public sealed class Ekran : IKullanici
{
    private sealed record Oge(Element Eleman, string Metin, ItemsView? Liste = null, object? Kalem = null);

    private readonly IKullanici _kullanici;
    private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _kalemler = new();
    private List<Oge> _ogeler = new();
    private StringBuilder _metin = new();
    private bool _mesgul;
    private int _bekleyenDiyalog;
    private Page? _sonSayfa;
    private static int _istekler; // the app's HTTP requests under way

    static Ekran() => System.Diagnostics.ActivitySource.AddActivityListener(new System.Diagnostics.ActivityListener
    {
        ShouldListenTo = kaynak => kaynak.Name == "System.Net.Http",
        Sample = (ref System.Diagnostics.ActivityCreationOptions<System.Diagnostics.ActivityContext> _) => System.Diagnostics.ActivitySamplingResult.AllData,
        ActivityStarted = _ => Interlocked.Increment(ref _istekler),
        ActivityStopped = _ => Interlocked.Decrement(ref _istekler),
    });

    public Ekran(IKullanici kullanici) => _kullanici = kullanici;

    public static async Task<Ekran> Baslat(string depoYolu, string sunucuAdresi, IKullanici kullanici)
    {
        var ekran = new Ekran(kullanici);
        Telefon.Kullanici = ekran;
        Telefon.Baslat(depoYolu, sunucuAdresi);
        await ekran.Bekle();
        return ekran;
    }

    /// <summary>The page Shell shows; a page shown for the first time gets its Appearing.</summary>
    public Page Sayfa
    {
        get
        {
            var shell = Shell.Current!;
            var sayfa = shell.CurrentPage
                ?? ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
            if (sayfa != _sonSayfa)
            {
                _sonSayfa = sayfa;
                Telefon.Etkinlestir(sayfa);
                ((IPageController)sayfa).SendAppearing();
            }
            return sayfa;
        }
    }

    // ---- the page as text ----

    public string Yaz()
    {
        var sayfa = Sayfa;
        _ogeler = new();
        _metin = new();
        _mesgul = false;
        _metin.AppendLine($"── {sayfa.GetType().Name}{(string.IsNullOrEmpty(sayfa.Title) ? "" : " · " + sayfa.Title)} ({Shell.Current!.CurrentState?.Location}) ──");
        Gez(sayfa, 0, false);
        return _metin.ToString();
    }

    private void Gez(Element e, int girinti, bool etiketsiz)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var dokunulur = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        switch (e)
        {
            case Label l:
                if (dokunulur) Satir(girinti, new Oge(l, EtiketMetni(l)), EtiketMetni(l) + " ☝");
                else if (!etiketsiz && !string.IsNullOrWhiteSpace(EtiketMetni(l))) Satir(girinti, null, EtiketMetni(l));
                return;
            case Button b:
                Satir(girinti, new Oge(b, b.Text ?? ""), $"<{b.Text}>" + (b.IsEnabled ? "" : " (pasif)"));
                return;
            case ImageButton ib:
                Satir(girinti, new Oge(ib, ib.Source?.ToString() ?? ""), $"<{ib.Source}>" + (ib.IsEnabled ? "" : " (pasif)"));
                return;
            case InputView g:
                var deger = g is Entry { IsPassword: true } ? new string('•', g.Text?.Length ?? 0) : g.Text;
                Satir(girinti, new Oge(g, g.Placeholder ?? ""), $"{g.Placeholder}: [{deger}]");
                return;
            case Picker p:
                var secenekler = string.Join(" · ", p.Items.Select((s, i) => $"{i}:{s}"));
                Satir(girinti, new Oge(p, p.Title ?? ""), $"{p.Title} ▾ {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "—")}  ({secenekler})".TrimStart());
                return;
            case DatePicker d:
                Satir(girinti, new Oge(d, ""), $"📅 {d.Date:yyyy-MM-dd}");
                return;
            case CheckBox c:
                Satir(girinti, new Oge(c, ""), c.IsChecked ? "☑" : "☐");
                return;
            case Switch s:
                Satir(girinti, new Oge(s, ""), s.IsToggled ? "● açık" : "○ kapalı");
                return;
            case ActivityIndicator { IsRunning: true }:
                _mesgul = true;
                Satir(girinti, null, "(yükleniyor…)");
                return;
            case RefreshView { IsRefreshing: true }:
                _mesgul = true;
                Satir(girinti, null, "(yenileniyor…)");
                break;
            case ItemsView liste:
                Liste(liste, girinti);
                return;
        }
        if (dokunulur)
        {
            Satir(girinti, new Oge(e, Etiketler(e)), Etiketler(e) + " ☝");
            etiketsiz = true;
        }
        foreach (var c in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
            Gez(c, girinti, etiketsiz);
    }

    private void Liste(ItemsView liste, int girinti)
    {
        var secilebilir = liste as SelectableItemsView;
        var eski = _kalemler.GetOrCreateValue(liste);
        var yeni = new Dictionary<object, View>();
        foreach (var kalem in liste.ItemsSource?.Cast<object>() ?? [])
        {
            if (kalem is null || yeni.ContainsKey(kalem)) continue;
            if (!eski.TryGetValue(kalem, out var gorunum))
            {
                var sablon = liste.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(kalem, liste) : liste.ItemTemplate;
                gorunum = sablon?.CreateContent() as View ?? new Label { Text = kalem.ToString() };
                gorunum.BindingContext = kalem;
                gorunum.Parent = liste;
            }
            yeni[kalem] = gorunum;
            if (!gorunum.IsVisible) continue;
            var secili = secilebilir != null && (Equals(secilebilir.SelectedItem, kalem) || secilebilir.SelectedItems?.Contains(kalem) == true);
            var dokunulur = secilebilir is { SelectionMode: not SelectionMode.None } || gorunum.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            var metin = Etiketler(gorunum);
            Satir(girinti, dokunulur ? new Oge(gorunum, metin, liste, kalem) : null, "• " + metin + (secili ? " ✓" : ""));
            foreach (var c in ((IVisualTreeElement)gorunum).GetVisualChildren().OfType<Element>())
                Gez(c, girinti + 1, true);
        }
        _kalemler.AddOrUpdate(liste, yeni);
        if (yeni.Count == 0 && liste.EmptyView is string bos) Satir(girinti, null, bos);
        else if (yeni.Count == 0 && liste.EmptyView is Element bosGorunum) Gez(bosGorunum, girinti, false);
    }

    private void Satir(int girinti, Oge? oge, string metin)
    {
        _metin.Append(new string(' ', girinti * 2));
        if (oge != null)
        {
            _ogeler.Add(oge);
            _metin.Append($"[{_ogeler.Count}] ");
        }
        _metin.AppendLine(metin);
    }

    private static string EtiketMetni(Label l) =>
        l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text ?? "";

    /// <summary>The visible labels under an element, joined (a list item's or a tappable layout's text).</summary>
    private static string Etiketler(Element e)
    {
        if (e is VisualElement { IsVisible: false }) return "";
        if (e is Label l) return EtiketMetni(l);
        var parcalar = ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().Select(Etiketler);
        return string.Join(" · ", parcalar.Where(p => !string.IsNullOrWhiteSpace(p)));
    }

    // ---- the finger ----

    private Oge Bul(string hedef, Func<Oge, bool> tur)
    {
        Yaz();
        if (int.TryParse(hedef, out var no) && no >= 1 && no <= _ogeler.Count) return _ogeler[no - 1];
        var adaylar = _ogeler.Where(tur).ToList();
        return adaylar.FirstOrDefault(o => o.Metin == hedef)
            ?? adaylar.FirstOrDefault(o => o.Metin.Contains(hedef, StringComparison.CurrentCultureIgnoreCase))
            ?? throw new InvalidOperationException($"Ekranda '{hedef}' yok.");
    }

    public Task Dokun(string hedef)
    {
        var oge = Bul(hedef, o => o.Eleman is not (InputView or Picker or DatePicker));
        var e = oge.Eleman;
        if (e is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"'{oge.Metin}' pasif.");
        var dokunma = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        switch (e)
        {
            case Button b:
                ((IButtonController)b).SendClicked();
                return Bekle(Gorev(b.Command));
            case ImageButton ib:
                ((IButtonController)ib).SendClicked();
                return Bekle(Gorev(ib.Command));
            case CheckBox c:
                c.IsChecked = !c.IsChecked;
                return Bekle();
            case Switch s:
                s.IsToggled = !s.IsToggled;
                return Bekle();
            case Entry en:
                ((IEntryController)en).SendCompleted();
                return Bekle(Gorev(en.ReturnCommand));
            case SearchBar sb:
                ((ISearchBarController)sb).OnSearchButtonPressed();
                return Bekle(Gorev(sb.SearchCommand));
        }
        if (dokunma != null)
        {
            typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
                .Invoke(dokunma, [e, null]);
            return Bekle(Gorev(dokunma.Command));
        }
        if (oge.Liste is SelectableItemsView liste)
        {
            if (liste.SelectionMode == SelectionMode.Multiple)
            {
                if (!liste.SelectedItems.Remove(oge.Kalem!)) liste.SelectedItems.Add(oge.Kalem!);
            }
            else liste.SelectedItem = oge.Kalem;
            return Bekle(Gorev(liste.SelectionChangedCommand));
        }
        throw new InvalidOperationException($"'{oge.Metin}' dokunulacak bir şey değil.");
    }

    public Task Yaz(string hedef, string metin)
    {
        if (Bul(hedef, o => o.Eleman is InputView).Eleman is not InputView g)
            throw new InvalidOperationException($"'{hedef}' yazılacak bir kutu değil.");
        g.Text = metin;
        return Bekle();
    }

    public Task Sec(string hedef, string secenek)
    {
        if (Bul(hedef, o => o.Eleman is Picker).Eleman is not Picker p)
            throw new InvalidOperationException($"'{hedef}' bir seçici değil.");
        p.SelectedIndex = int.TryParse(secenek, out var i) ? i : p.Items.IndexOf(secenek);
        return Bekle();
    }

    public Task Tarih(string hedef, DateTime tarih)
    {
        if (Bul(hedef, o => o.Eleman is DatePicker).Eleman is not DatePicker d)
            throw new InvalidOperationException($"'{hedef}' bir tarih seçici değil.");
        d.Date = tarih;
        return Bekle();
    }

    /// <summary>The phone's back button: the page may keep it; else the navigation stack is popped.</summary>
    public async Task Geri()
    {
        var sayfa = Sayfa;
        if (sayfa.SendBackButtonPressed()) { await Bekle(); return; }
        if (Shell.Current!.CurrentItem.CurrentItem.Stack.Count <= 1)
            throw new InvalidOperationException("Geri gidilecek sayfa yok.");
        await Bekle(Shell.Current.GoToAsync(".."));
    }

    /// <summary>Pull to refresh: the platform turns the RefreshView's indicator on, as a finger pulling the list does.</summary>
    public Task Cek()
    {
        var yenile = ((IVisualTreeElement)Sayfa).GetVisualTreeDescendants().OfType<RefreshView>().FirstOrDefault()
            ?? throw new InvalidOperationException("Ekranda çekilecek liste yok.");
        ((IRefreshView)yenile).IsRefreshing = true;
        return Bekle(Gorev(yenile.Command));
    }

    private static Task? Gorev(ICommand? komut) => (komut as IAsyncRelayCommand)?.ExecutionTask;

    /// <summary>Waits for the task, then until the screen stays the same for 300 ms with nothing busy.</summary>
    public async Task Bekle(Task? gorev = null)
    {
        var sinir = DateTime.UtcNow.AddSeconds(10);
        bool Zaman() => DateTime.UtcNow < sinir || _bekleyenDiyalog > 0;
        while (gorev is { IsCompleted: false } && Zaman()) await Task.Delay(20);
        string? onceki = null;
        var sabit = DateTime.UtcNow;
        while (Zaman())
        {
            string? metin;
            try { metin = Yaz(); } catch (InvalidOperationException) { metin = null; }
            if (metin != onceki) (onceki, sabit) = (metin, DateTime.UtcNow);
            else if (!_mesgul && _bekleyenDiyalog == 0 && _istekler == 0 && DateTime.UtcNow - sabit > TimeSpan.FromMilliseconds(300)) break;
            await Task.Delay(50);
        }
        if (gorev is { IsFaulted: true }) await gorev;
    }

    // ---- dialogs: counted while they wait, answered by the user ----

    private async Task<T> Diyalog<T>(Func<Task<T>> sor)
    {
        Interlocked.Increment(ref _bekleyenDiyalog);
        try { return await sor(); }
        finally { Interlocked.Decrement(ref _bekleyenDiyalog); }
    }

    public Task<bool> UyariAsync(AlertArguments a) => Diyalog(() => _kullanici.UyariAsync(a));
    public Task<string?> SecimAsync(ActionSheetArguments a) => Diyalog(() => _kullanici.SecimAsync(a));
    public Task<string?> SoruAsync(PromptArguments a) => Diyalog(() => _kullanici.SoruAsync(a));
}

/// <summary>A dialog as text, and the answer a typed line gives.</summary>
public static class Diyalog
{
    public static string Metin(AlertArguments a) =>
        $"[uyarı] {a.Title}: {a.Message}  ({string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(s => s != null))})";

    public static string Metin(ActionSheetArguments a) =>
        $"[seçim] {a.Title}: " + string.Join(" · ", Secenekler(a).Select((s, i) => $"{i + 1}:{s}"));

    public static string Metin(PromptArguments a) =>
        $"[soru] {a.Title}: {a.Message}  (yazın; '{a.Cancel}' vazgeçer)";

    private static List<string> Secenekler(ActionSheetArguments a) =>
        new[] { a.Destruction }.Concat(a.Buttons ?? []).Append(a.Cancel).Where(s => s != null).ToList()!;

    /// <summary>Alert: "evet", "e" or the accept button's text is yes; anything else no.</summary>
    public static bool Cevap(AlertArguments a, string? satir) =>
        a.Accept != null && satir != null
        && (satir.Trim().ToLowerInvariant() is "evet" or "e" || string.Equals(satir.Trim(), a.Accept, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Action sheet: the item's number or its text; nothing is the cancel button.</summary>
    public static string? Cevap(ActionSheetArguments a, string? satir)
    {
        var secenekler = Secenekler(a);
        if (string.IsNullOrWhiteSpace(satir)) return a.Cancel;
        return int.TryParse(satir, out var i) && i >= 1 && i <= secenekler.Count ? secenekler[i - 1] : satir.Trim();
    }

    /// <summary>Prompt: the line is the text; the cancel button's text (or end of input) cancels.</summary>
    public static string? Cevap(PromptArguments a, string? satir) =>
        satir == null || string.Equals(satir.Trim(), a.Cancel, StringComparison.CurrentCultureIgnoreCase) ? null : satir;
}

/// <summary>A user for tests: answers dialogs from a queue and keeps what was shown.</summary>
public sealed class SiraliKullanici(params string[] cevaplar) : IKullanici
{
    public Queue<string> Cevaplar { get; } = new(cevaplar);
    public List<string> Gosterilenler { get; } = new();

    private string Sonraki(string metin)
    {
        Gosterilenler.Add(metin);
        return Cevaplar.TryDequeue(out var c) ? c : throw new InvalidOperationException("Cevapsız diyalog: " + metin);
    }

    public Task<bool> UyariAsync(AlertArguments a) => Task.FromResult(Diyalog.Cevap(a, Sonraki(Diyalog.Metin(a))));
    public Task<string?> SecimAsync(ActionSheetArguments a) => Task.FromResult(Diyalog.Cevap(a, Sonraki(Diyalog.Metin(a))));
    public Task<string?> SoruAsync(PromptArguments a) => Task.FromResult(Diyalog.Cevap(a, Sonraki(Diyalog.Metin(a))));
}
