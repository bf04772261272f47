// The phone stand-in program: plays the phone's part for the real app (MauiProgram.CreateMauiApp()). Shows the
// current page as text, reads typed commands (interactive or a piped script; end of input quits), answers the
// app's dialogs from the next input line, and prints toasts, notifications and Launcher openings.
//   dotnet run --project stubs/KRAL.Telefon -- --sunucu http://127.0.0.1:5080/ --depo kral-telefon.json
using CommunityToolkit.Maui.Alerts;
using KRAL.Telefon;
using Microsoft.Maui.Controls.Internals;
using Plugin.LocalNotification;

// Each input line is split into at most three words, so the text after the second word stays whole
// for yaz. The line then runs the matching Ekran call, and InvalidOperationException and
// FormatException messages are printed before the screen is redrawn. KonsolKullanicisi queues the
// lines its background thread reads and gives each one to a waiting dialog before a waiting
// command. Once input ends, the null stays queued, so every later Satir or dialog answer also gets
// null and the loop stops.
const string Yardim = """
    Komutlar (N: ekrandaki [N] numarası):
      dokun N            düğmeye / dokunulur yazıya / liste satırına / kutucuğa dokun
      yaz N metin        kutuya metin yaz (Entry, Editor, SearchBar)
      sec N i            seçicide i. seçeneği seç (0'dan; ya da seçeneğin adı)
      tarih N yyyy-MM-dd tarih seç
      geri               telefonun geri tuşu
      cek                listeyi aşağı çek (yenile)
      pano metin         panoya metin kopyala (ör. bir ürün linki)
      goster             ekranı yeniden yaz
      yardim             bu yardım
      cik                çık
    Uygulama bir soru sorduğunda cevap bir sonraki satırdır (evet/hayır, düğme adı, numara ya da metin).
    """;

string sunucu = "http://127.0.0.1:5080/", depo = "kral-telefon.json";
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--sunucu") sunucu = args[i + 1];
    else if (args[i] == "--depo") depo = args[i + 1];
}

var konsol = new KonsolKullanicisi();
Toast.Gosterildi += m => Console.WriteLine($"  [toast] {m}");
LocalNotificationCenter.Current.Degisti += m => Console.WriteLine($"  [bildirim] {m}");
Essentials.Acici.Acildi += a => Console.WriteLine($"  [açıldı] {a}");

Console.WriteLine($"KRAL telefon — sunucu {sunucu}, depo {Path.GetFullPath(depo)}. Komutlar için: yardim");
var ekran = await Ekran.Baslat(depo, sunucu, konsol);
Console.Write(ekran.Yaz());

while (await konsol.Satir() is { } satir)
{
    var p = satir.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (p.Length == 0) continue;
    try
    {
        switch (p[0])
        {
            case "cik": return;
            case "yardim": Console.WriteLine(Yardim); continue;
            case "dokun" when p.Length >= 2: await ekran.Dokun(string.Join(' ', p[1..])); break;
            case "yaz" when p.Length >= 2: await ekran.Yaz(p[1], p.Length > 2 ? p[2] : ""); break;
            case "sec" when p.Length == 3: await ekran.Sec(p[1], p[2]); break;
            case "tarih" when p.Length == 3: await ekran.Tarih(p[1], DateTime.ParseExact(p[2], "yyyy-MM-dd", null)); break;
            case "geri": await ekran.Geri(); break;
            case "cek": await ekran.Cek(); break;
            case "pano" when p.Length >= 2: await Essentials.Pano.SetTextAsync(string.Join(' ', p[1..])); break;
            case "goster": await ekran.Bekle(); break;
            default: Console.WriteLine("Anlaşılmadı; komutlar için: yardim"); continue;
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException or FormatException)
    {
        Console.WriteLine("! " + ex.Message);
    }
    Console.Write(ekran.Yaz());
}

/// <summary>The user at the console. One thread reads the input; a line goes to a waiting dialog first, else
/// to the command loop. A piped script's lines are echoed, so the transcript shows them.</summary>
sealed class KonsolKullanicisi : IKullanici
{
    private readonly Queue<string?> _satirlar = new();
    private TaskCompletionSource<string?>? _komut, _diyalog;

    public KonsolKullanicisi() => new Thread(() =>
    {
        string? s;
        do Ver(s = Console.ReadLine()); while (s != null);
    }) { IsBackground = true }.Start();

    private void Ver(string? s)
    {
        lock (_satirlar)
        {
            var bekleyen = _diyalog ?? _komut;
            if (bekleyen == null) { _satirlar.Enqueue(s); return; }
            if (bekleyen == _diyalog) _diyalog = null; else _komut = null;
            bekleyen.SetResult(Yankila(s));
            if (s == null) _satirlar.Enqueue(null);
        }
    }

    private Task<string?> Al(bool diyalog)
    {
        lock (_satirlar)
        {
            if (_satirlar.TryPeek(out var s))
            {
                if (s != null) _satirlar.Dequeue();
                return Task.FromResult(Yankila(s));
            }
            var t = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (diyalog) _diyalog = t; else _komut = t;
            return t.Task;
        }
    }

    private static string? Yankila(string? s)
    {
        if (s != null && Console.IsInputRedirected) Console.WriteLine("> " + s);
        return s;
    }

    public Task<string?> Satir() => Al(false);

    private async Task<string?> Sor(string metin)
    {
        Console.WriteLine("  " + metin);
        return await Al(true);
    }

    public async Task<bool> UyariAsync(AlertArguments a) => Diyalog.Cevap(a, await Sor(Diyalog.Metin(a)));
    public async Task<string?> SecimAsync(ActionSheetArguments a) => Diyalog.Cevap(a, await Sor(Diyalog.Metin(a)));
    public async Task<string?> SoruAsync(PromptArguments a) => Diyalog.Cevap(a, await Sor(Diyalog.Metin(a)));
}
