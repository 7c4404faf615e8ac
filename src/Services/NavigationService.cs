using AlsaLix.Models;
using AlsaLix.Pages;
using AlsaLix.ViewModels;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AlsaLix.Services
{
    /// <summary>
    /// Relies on App.Master and App.Navigator already being set up by the master page.
    /// </summary>
    public class NavigationService
    {
        public NavigationService(){
        }

        /// <summary>
        /// Navigates to specific page.
        /// </summary>
        /// <param name="PageName">Name of the Page to navigate.</param>
        public async Task Navigate(string PageName){

            //We hide the Hamburger Menu Every time we press an option in the menu
            //This command should be in the switch bucle below since I was having problems at the
            //moment to open for the first time and the Mastage was not able to find the Navigator
            //From here I use the Refrenece Variable to access to Master page since we now have it
            //built in the Constructor of the Masteraged.xaml.cs

            App.Master.IsPresented = false;

            // Names that match no case do nothing beyond closing the menu.
            switch (PageName)
            {
                //Switch that uses name of the page to Navigate to.
                //Pushing to Detail and Main or MenuMaster can be assumed that
                //is the first page of the application calling as parameter
                //Pop must be used before of the method PushAsync otherwise the user
                //navigation a backstack will be setup and the user could go back and
                //repeat the login process.
                case "UserDetailPage":
                    await App.Navigator.PushAsync(new UserDetailPage());
                    break;
                case "UserLogedPage":
                    // UserLogedPage and UserPage both push the same page type.
                    await App.Navigator.PushAsync(new UserPage());
                    break;
                case "UserPage":
                    await App.Navigator.PushAsync(new UserPage());
                    break;
                case "AdminPage":
                    await App.Navigator.PushAsync(new AdminPage());
                    break;
                case "AdminScoresPage":
                    await App.Navigator.PushAsync(new AdminScoresPage());
                    break;
                case "ScoresPage":
                    await App.Navigator.PushAsync(new ScoresPage());
                    break;
                case "LastScoresPage":
                    await App.Navigator.PushAsync(new LastScoresPage());
                    break;
                case "LogoutPage":
                    // Logout swaps out the MainPage rather than pushing onto the navigation stack,
                    // so the user cannot go back.
                    Logout();
                    break;
            }
        }

        private void Logout()
        {
            //Remove all ActiveDirectory Authentication cache
            //Existing token in memory cache
            AuthenticationContext authContext = new AuthenticationContext(MainViewModel.GetInstance()._authority);
            // Clears the ADAL token cache for the stored authority, so the next sign-in has to
            // authenticate again.
            authContext.TokenCache.Clear();

            //We use the Master Object to Push to the first screen of the application tha just
            //after the BasePage that is confugured for the propose of being integrated with the
            //upper horizontal area of the phone and therefore being plenty adaptable to any kind of
            //device. The Main was configured at the begining of the building of the application we
            //shuold create a page as deatailpage mastepage and later on redircet to them.
            //This is done in this way because they depends of the application design
            Application.Current.MainPage = new MainPage();
        }

        /// <summary>
        /// Closes the current navigation page.
        /// Normally used to close Modally added pages.
        /// </summary>
        public async Task Back(){
            // Throws or does nothing useful when the stack is already at its root, depending on
            // the platform.
            await App.Navigator.PopAsync();
        }

        /// <summary>
        /// Going back to Menu Master, Back to first-screen or root-screen. Remember the Pos.State
        /// Provides a new instance of the page, proper usage use it in LogOut
        /// </summary>
        public async Task BackToMainPage(){
            await App.Navigator.PopToRootAsync();
        }

        /// <summary>
        /// Order matters: authority and tokens are set before anything that may call the directory,
        /// and the users are loaded before the images are fetched.
        /// </summary>
        internal void SetUsersPage(List<User> users, string authority, AuthenticationResult authResultService, User userLoged, AuthenticationResult authResult, List<Classes.LastScores> lastScores)
        {
            var viewModel = MainViewModel.GetInstance();

            //Save the principal variable values that will be load from ViewModel in the future
            viewModel.SetAuthority(authority);
            // Two authentication results are kept, one for the service and one for the signed-in
            // user.
            viewModel.SetAuthentication(authResultService, authResult);

            //Load User and all the users
            viewModel.LoadUser(userLoged);
            // Images are loaded later in the background, after the users exist.
            viewModel.LoadUsers(users, false);

            //Load Criterias
            viewModel.LoadCriterias();

            //Register the device for notifications
            viewModel.RegisterDevice();

            //Load Menu Options
            viewModel.LoadMenu();

            //Load the User´s most important scores
            viewModel.LastUserScores(lastScores);

            //Load the Images after setting the User Page with the set of users
            var task = new Task(() =>
            {
                // Runs off the UI thread, so LoadImages must not assume it can touch the UI
                // directly.
                viewModel.LoadImages();
            });

            //Start de background task
            task.Start();

            //Start the application with the Userpage
            Application.Current.MainPage = new MasterPage();
        }
    }
}
