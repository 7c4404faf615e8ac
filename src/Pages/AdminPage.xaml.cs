/*
 * Code-behind for a Xamarin.Forms page whose content comes from compiled XAML, with no added
 * logic.
 */
using AlsaLix.ViewModels;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlsaLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : ContentPage
    {
        public AdminPage()
        {
            // Builds the XAML-declared elements; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
