/*
 * Loads the page from XAML, then on Android may set the search filter's height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AlsaLix.Interfaces;

namespace AlsaLix.Pages
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class UserPage : ContentPage
	{
		public UserPage ()
		{
			InitializeComponent ();

			// Short-circuiting means IVersionValidated is resolved only on Android.
			if (Device.OS == TargetPlatform.Android 
				&& DependencyService.Get<IVersionValidated> ().BuildVersion ()) {
				searchFilter.HeightRequest = 50;
			}
		}
	}
}
