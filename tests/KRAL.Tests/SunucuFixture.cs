using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;

namespace KRAL.Tests;

/// <summary>The server stand-in (stubs/KRAL.Sunucu) on a free loopback port, shared by the tests of a run.</summary>
public sealed class SunucuFixture : IAsyncLifetime
{
    private WebApplication? _uygulama;

    /// <summary>The bound address, e.g. "http://127.0.0.1:PORT/".</summary>
    public string Adres { get; private set; } = "";

    /// <summary>The paths of the requests the server got.</summary>
    public ConcurrentQueue<string> Istekler { get; } = new();

    public async Task InitializeAsync()
    {
        _uygulama = SunucuUygulamasi.Olustur(["--urls", "http://127.0.0.1:0"]);
        _uygulama.Use((istek, sonraki) => { Istekler.Enqueue(istek.Request.Path); return sonraki(istek); });
        await _uygulama.StartAsync();
        Adres = _uygulama.Urls.First().TrimEnd('/') + "/";
    }

    public async Task DisposeAsync()
    {
        if (_uygulama == null) return;
        await _uygulama.StopAsync();
        await _uygulama.DisposeAsync();
    }
}

[CollectionDefinition("Sunucu")]
public class SunucuKoleksiyonu : ICollectionFixture<SunucuFixture> { }
