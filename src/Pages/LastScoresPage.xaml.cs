/*
 * Loads the logged-in user's last scores each time the page appears and passes them to the shared
 * MainViewModel singleton, which also holds the busy flag IsRunningScore. The steps run in a fixed
 * order: connectivity check, then token check (an expired token goes to LogoutPage), then the API
 * call with the user id and the cached token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlsaLix.Classes;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using Plugin.Connectivity;

namespace AlsaLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LastScoresPage : ContentPage
    {
        #region Atributos
        ApiService apiService;
        DataService dataService;
        DialogService dialogService;
        NavigationService navigationService;
        ValidationService validationService;
        #endregion

        #region Propiedades
        /// <summary>
        /// Copied from the view model once in the constructor, so a token renewed later is not seen
        /// by this page.
        /// </summary>
        string _token;
        public MainViewModel mainviewModel { get; set; }
        #endregion

        #region Constructor
        public LastScoresPage()
        {
            InitializeComponent();
            apiService = new ApiService();
            dataService = new DataService();
            dialogService = new DialogService();
            validationService = new ValidationService();
            navigationService = new NavigationService();
            mainviewModel = MainViewModel.GetInstance();
            _token = mainviewModel.Token;
         }
        #endregion

        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Returns before the busy flag is set, so an offline visit leaves the view model
                // untouched.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    await Task.Delay(1000);   //Tiempo de espera
                    await navigationService.Navigate("LogoutPage");
                    return;
                }
                // If UserLoged is null, this throws and the catch block reports the error.
                var userId = mainviewModel.UserLoged.UserId;
                // Mostrar la animacion de que la pagina esta cargando
                mainviewModel.IsRunningScore = true;

                // Each appearance issues a fresh request; results are not cached between visits.
                List<LastScores> lastScores = await apiService.GetLastScores<LastScores>("Scores", "GetLastScores", userId, _token);

                // A null result and an empty list are treated the same way, showing the Status
                // element instead of scores.
                if (lastScores != null && lastScores.Count > 0)
                {
                    mainviewModel.LastUserScores(lastScores);
                }
                else
                {
                    // On a null or empty result this branch clears the busy flag; when scores
                    // arrive, clearing it is left to LastUserScores.
                    Status.IsVisible = true;
                    mainviewModel.IsRunningScore = false;
                }

            }
            catch (Exception ex)
            {
                // The error is shown to the user and the busy overlay is cleared.
                await dialogService.ShowMessage("Error", ex.Message);
                mainviewModel.IsRunningScore = false;
            }
           
        }
    }
}
