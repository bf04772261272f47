/*
 * Builds the app by registering App with the Community Toolkit and then filling the dependency
 * container that pages and view models are resolved from. The API client, session and service
 * objects are singletons, so every screen shares one instance and whatever state it holds for the
 * app's lifetime. Each page and its view model are transient, so each navigation gets a fresh
 * pair, and a page receives its view model through its constructor.
 */
using CommunityToolkit.Maui;
using CYRIVIA.Mobile.Genel.Services;
using CYRIVIA.Mobile.Genel.ViewModels;
using CYRIVIA.Mobile.Genel.ViewModels.Destek;
using CYRIVIA.Mobile.Genel.Views;
using CYRIVIA.Mobile.Genel.Views.Destek;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;
using CYRIVIA.Mobile.Views.Talep;

namespace CYRIVIA.Mobile.Genel;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().UseMauiCommunityToolkit();

        var s = builder.Services;
        // A factory is needed here because the client takes an HttpClient in its constructor; that
        // single HttpClient then serves the whole app.
        s.AddSingleton(_ => new CyriviaApiClient(new HttpClient()));
        s.AddSingleton<ApiOturumu>();
        s.AddSingleton<OperasyonApiServisi>();
        s.AddSingleton<PdksHatirlaticiServisi>();

        s.AddTransient<GenelLoginPage>().AddTransient<GenelLoginViewModel>();
        s.AddTransient<GenelPanoPage>().AddTransient<GenelPanoViewModel>();
        s.AddTransient<SifreDegistirPage>().AddTransient<SifreDegistirViewModel>();
        s.AddTransient<GenelAyarlarPage>().AddTransient<GenelAyarlarViewModel>();
        s.AddTransient<YakindaPage>();
        s.AddTransient<DestekPanelPage>().AddTransient<DestekPanelViewModel>();
        s.AddTransient<DestekOlusturPage>().AddTransient<DestekOlusturViewModel>();
        s.AddTransient<DestekTaleplerimPage>().AddTransient<DestekTaleplerimViewModel>();
        s.AddTransient<DestekHavuzPage>().AddTransient<DestekHavuzViewModel>();
        s.AddTransient<TalepPanelPage>().AddTransient<TalepPanelViewModel>();
        s.AddTransient<TalepOlusturPage>().AddTransient<TalepOlusturViewModel>();
        s.AddTransient<TalepSatirPage>().AddTransient<TalepSatirViewModel>();
        s.AddTransient<TaleplerimPage>().AddTransient<TaleplerimViewModel>();
        s.AddTransient<TalepDetayPage>().AddTransient<TalepDetayViewModel>();
        s.AddTransient<OnayMerkeziPage>().AddTransient<OnayMerkeziViewModel>();
        s.AddTransient<PdksPage>().AddTransient<PdksViewModel>();

        return builder.Build();
    }
}
