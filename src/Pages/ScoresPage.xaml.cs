/*
 * Loads users' monthly scores from the API each time the page appears and shows them through the
 * shared MainViewModel. The constructor creates its own service instances, binds the page to that
 * singleton view model and reads the token once. OnAppearing checks connectivity and the token,
 * maps each returned score to a UserItemViewModel with an image, and replaces the view model's
 * Scores collection. A null or empty result shows the Status element instead.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Classes;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlsaLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScoresPage : ContentPage
    {

        #region Attributes
        ApiService apiService;
        DataService dataService;
        DialogService dialogService;
        NavigationService navigationService;
        ValidationService validationService;
        /// <summary>
        /// Read from the view model once, in the constructor, so a token that changes later is not
        /// used by this page.
        /// </summary>
        string _token;
        #endregion

        #region Constructor
        public ScoresPage()
        {
            InitializeComponent();
            apiService = new ApiService();
            dataService = new DataService();
            dialogService = new DialogService();
            validationService = new ValidationService();
            navigationService = new NavigationService();
            mainviewModel = MainViewModel.GetInstance();
            _token = mainviewModel.Token;

            BindingContext = mainviewModel;
        }
        #endregion

        #region Properties
        public MainViewModel mainviewModel
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Because this is async void, callers cannot await it; errors inside the try are shown in
        /// a dialog.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }
                // When the token is invalid, the page waits one second after the message, then
                // navigates to LogoutPage without loading scores.
                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    await Task.Delay(1000);
                    await navigationService.Navigate("LogoutPage");
                    return;
                }
                List<ScoreMonth> monthscores = await apiService.GetTempScores<ScoreMonth>("Scores", "GetTempScores", _token);

                if (monthscores != null && monthscores.Count > 0)
                {
                    var scorers = new List<UserItemViewModel>();
                    // Sorting by FullName gives an alphabetical list whatever order the API
                    // returns.
                    foreach (var score in monthscores.OrderBy(s => s.FullName))
                    {
                        // The image falls back in order: the matching entry in Users, then the
                        // logged-in user's own image if the Id is theirs, then the generic
                        // ic_users.png icon.
                        ImageSource image = mainviewModel.Users.Where(u => u.Id == score.Id).Select(i => i.ImageSource).FirstOrDefault();
                        if (image == null && score.Id == mainviewModel.UserLoged.UserId)
                        {
                            image = mainviewModel.UserLoged.ImageSource;//si el usuario actual administra main no ha cargado users
                        }
                        else if (image == null)
                        {
                            image = ImageSource.FromFile("ic_users.png");
                        }
                        scorers.Add(new UserItemViewModel
                        {
                            FullName = score.FullName,
                            Id = score.Id,
                            ImageSource = image
                        });
                    }
                    // The whole collection is replaced rather than appended to.
                    mainviewModel.Scores = new ObservableCollection<UserItemViewModel>(scorers);

                }
                else
                {
                    // When no scores come back, the existing Scores collection is left as it was.
                    Status.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                await dialogService.ShowMessage("Error", ex.Message);
            }
        }
        #endregion
    }
}
