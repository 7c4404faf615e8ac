/*
 * Starts the Xamarin.Forms application with a MainPage as its root. The lifecycle hooks are empty,
 * and two static properties expose navigation and master pages app-wide.
 */
using Xamarin.Forms;
using GalaSoft.MvvmLight.Command;
using AlsaLix.Pages;

namespace AlsaLix
{
    public partial class App : Application
    {
        public static NavigationPage Navigator { get; internal set; }
        public static MasterPage Master { get; internal set; }

        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

    }
}
