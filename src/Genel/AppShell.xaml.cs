using CYRIVIA.Mobile.Genel.Views;

namespace CYRIVIA.Mobile.Genel
{
    public partial class AppShell : Microsoft.Maui.Controls.Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
