/*
 * Each colleague row creates its own ApiService, DialogService, NavigationService and
 * ValidationService, and reads the criteria and the signed-in user from the shared
 * MainViewModel.GetInstance(). Selecting a row stores it as MainViewModel's current user and opens
 * UserDetailPage, where the same object collects CriteriaId and Comments. SendGoal then checks the
 * input, builds a ScoreAdminRequest and posts it to the Scores controller, going back on success.
 * IsRunning is set once the connectivity check passes and cleared on every exit after that,
 * including the catch.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Classes;
using AlsaLix.Services;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AlsaLix.ViewModels
{
    /// <summary>
    /// A colleague in the lists, and the colleague who gets a goal on UserDetailPage.
    /// </summary>
    public class UserItemViewModel : INotifyPropertyChanged
    {
        #region Atributos

        private ApiService apiService;
        private DialogService dialogService;
        private NavigationService navigationService;
        private ValidationService validationService;

        private ImageSource imageSource;
        private string criteriaId;
        private bool isRunning;

        #endregion

        #region Propiedades

        public string Id { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string City { get; set; }

        public string Phone { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string Comments { get; set; }

        public ObservableCollection<EvaluationCriteriaViewModel> Criterias
        {
            // Not stored per item: every row returns MainViewModel's collection, so all rows share
            // one list of criteria.
            get { return MainViewModel.GetInstance().Criterias; }
        }

        public ImageSource ImageSource
        {
            get { return imageSource; }

            set
            {
                // PropertyChanged fires only on a real change; for strings != compares content, so
                // setting an equal string raises nothing.
                if (imageSource != value)
                {
                    imageSource = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageSource)));
                }
            }
        }

        public string CriteriaId
        {
            get { return criteriaId; }

            set
            {
                if (criteriaId != value)
                {
                    criteriaId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CriteriaId)));
                }
            }
        }

        public bool IsRunning
        {
            get { return isRunning; }

            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public UserItemViewModel()
        {
            apiService = new ApiService();
            dialogService = new DialogService();
            navigationService = new NavigationService();
            validationService = new ValidationService();
        }

        #endregion

        #region Comandos

        public ICommand SelectUserCommand
        {
            get
            {
                // A new RelayCommand on each read, built without a can-execute check.
                return new RelayCommand(SelectUser);
            }
        }

        async void SelectUser()
        {
            // Set before Navigate is awaited, so MainViewModel already holds this item when the
            // detail page opens.
            MainViewModel.GetInstance().SetCurrentUser(this);
            await navigationService.Navigate("UserDetailPage");
        }

        public ICommand SendGoalCommand
        {
            get
            {
                return new RelayCommand(SendGoal);
            }
        }

        /// <summary>
        /// The signed-in user gives this colleague a goal. The checks follow AdminItemViewModel's
        /// SendGoal: connectivity, token, no goal of the pair within 24 hours, criterion, reason.
        /// </summary>
        async void SendGoal()
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                var userLoged = mainViewModel.UserLoged;

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                // Set only after the connectivity check, so the offline exit has nothing to clear.
                IsRunning = true;

                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    IsRunning = false;
                    await Task.Delay(1000);
                    // An expired token ends the send here, after a one-second wait, by opening
                    // LogoutPage instead of posting.
                    await navigationService.Navigate("LogoutPage");
                    return;
                }

                // Scorer is this colleague and assistant the signed-in user, in that order. Any
                // returned goal blocks the send; a failed call gives null and lets it go on.
                var resp = await apiService.GetScorePerDay<ScoreRequest>("Scores", "GetScorePerDay", mainViewModel.Token, Id, userLoged.UserId);

                if (resp != null)
                {
                    await dialogService.ShowMessage("Advertencia", "Solo se puede registrar un gol por usuario cada 24 horas");
                    IsRunning = false;
                    return;
                }

                // Checked only after the server round trip, so a missing criterion still costs one
                // call.
                if (String.IsNullOrEmpty(CriteriaId))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un criterio de evaluación");
                    IsRunning = false;
                    return;
                }

                // IsNullOrEmpty lets a reason of only spaces through.
                if (String.IsNullOrEmpty(Comments))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes argumentar la calificación");
                    IsRunning = false;
                    return;
                }

                // UserScorer always goes out as guest_account, whatever the colleague's role,
                // while the giver's own RolType fills both UserAssistant and AssignedBy. Each
                // attempt gets a new GUID, so two sends are two distinct goals. DateTime.UtcNow is
                // read separately for each object.
                ScoreAdminRequest scoreAdmin = new ScoreAdminRequest
                {
                    Score = new ScoreRequest
                    {
                        ScoreId = Guid.NewGuid().ToString().ToUpper(),
                        ScorerId = Id,
                        AssistantId = userLoged.UserId,
                        CriteriaId = CriteriaId,
                        Reason = Comments,
                        AssignedBy = userLoged.RolType,
                        CreationDatetime = DateTime.UtcNow,
                    },
                    UserScorer = new UserRequest
                    {
                        UserId = Id,
                        DisplayName = FullName,
                        Email = Email,
                        RolType = "guest_account",
                        RegistrationDatetime = DateTime.UtcNow,
                    },
                    UserAssistant = new UserRequest
                    {
                        UserId = userLoged.UserId,
                        DisplayName = userLoged.FullName,
                        Email = userLoged.Email,
                        RolType = userLoged.RolType,
                        RegistrationDatetime = DateTime.UtcNow,
                    },
                };

                // Posted to the Scores controller with no method segment. SendModel always returns
                // a Response, so IsSuccess is read without a null check.
                var response = await apiService.Post<ScoreAdminRequest>("Scores", mainViewModel.Token, scoreAdmin);

                IsRunning = false;

                if (!response.IsSuccess)
                {
                    // The API's refusal message, or the text of a connection or JSON error.
                    await dialogService.ShowMessage("Error", response.Message);
                    return;
                }

                // Back only on success; CriteriaId and Comments are not cleared here and stay on
                // this object.
                await navigationService.Back();
            }
            catch (Exception e)
            {
                // SendGoal is async void, so this catch is the only handler for its exceptions; it
                // clears the busy flag and shows the message.
                IsRunning = false;
                await dialogService.ShowMessage("Error", e.Message);
            }
        }

        #endregion
    }
}
