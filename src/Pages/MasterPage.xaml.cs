using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlsaLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        public MasterPage()
        {
            InitializeComponent();
            // NavigationService pushes onto this navigator and closes this menu.
            App.Navigator = navigator;
            App.Master = this;
        }
    }
}
