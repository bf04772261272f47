/*
 * Sets up the app's Shell and maps each route name to a page type, so that Shell navigation such
 * as GoToAsync("pdks") can build the matching page when it is requested.
 */
using CYRIVIA.Mobile.Genel.Views;

namespace CYRIVIA.Mobile.Genel
{
    public partial class AppShell : Microsoft.Maui.Controls.Shell
    {
        public AppShell()
        {
            InitializeComponent();
            // The route strings are the names that navigation calls use, so renaming one breaks
            // every GoToAsync that passes the old name.
            Routing.RegisterRoute("sifredegistir", typeof(SifreDegistirPage));
            Routing.RegisterRoute("ayarlar", typeof(GenelAyarlarPage));
            Routing.RegisterRoute("yakinda", typeof(YakindaPage));
            Routing.RegisterRoute("destekpanel", typeof(Views.Destek.DestekPanelPage));
            Routing.RegisterRoute("destekolustur", typeof(Views.Destek.DestekOlusturPage));
            Routing.RegisterRoute("destektaleplerim", typeof(Views.Destek.DestekTaleplerimPage));
            // These request pages come from the Mobile.Views namespace, while the other pages here
            // come from Genel.Views.
            Routing.RegisterRoute("taleppanel", typeof(Mobile.Views.Talep.TalepPanelPage));
            Routing.RegisterRoute("talepolustur", typeof(Mobile.Views.Talep.TalepOlusturPage));
            Routing.RegisterRoute("taleplerim", typeof(Mobile.Views.Talep.TaleplerimPage));
            Routing.RegisterRoute("talepdetay", typeof(Mobile.Views.Talep.TalepDetayPage));
            Routing.RegisterRoute("talepsatir", typeof(Mobile.Views.Talep.TalepSatirPage));
            Routing.RegisterRoute("destekhavuz", typeof(Views.Destek.DestekHavuzPage));
            Routing.RegisterRoute("onaymerkezi", typeof(OnayMerkeziPage));
            Routing.RegisterRoute("pdks", typeof(PdksPage));
        }
    }
}
