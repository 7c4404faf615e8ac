/*
 * Backs an administrator screen that either triggers month score notifications for a chosen month
 * and year, or records a score between two selected users. The constructor fills fixed month and
 * year pick lists and creates its own service instances. The bound properties carry the user's
 * selections, and each command handler reads them. Every handler follows the same sequence: check
 * connectivity, set IsRunning, validate the session token (logging out on failure), validate the
 * selections, then call ApiService and navigate back. Once IsRunning has been set, every exit path
 * clears it, the catch block included.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Classes;
using AlsaLix.Services;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AlsaLix.ViewModels
{
    using System.ComponentModel;

    public class AdminItemViewModel : INotifyPropertyChanged
    {
        #region Atributos

        /// <summary>
        /// These are private service instances created in the constructor. The command handlers use
        /// them for dialogs, navigation, token checks and API calls.
        /// </summary>
        private DataService dataService;
        private ApiService apiService;
        private DialogService dialogService;
        private NavigationService navigationService;
        private ValidationService validationService;

        /// <summary>
        /// These are selections that SendGoal reads. It treats null or empty as no selection, and
        /// compares ScorerId and AssistantId with each other, with the logged user's id and with
        /// the Users entries.
        /// </summary>
        private string criteriaId;
        private string scorerId;
        private string assistantId;

        private bool isRunning;

        /// <summary>
        /// Zero means nothing is selected. The pick lists use ids 1 to 12 and 2017 to 2022, and the
        /// notification handlers reject 0 and reset both fields to 0 after a completed request.
        /// </summary>
        private int monthId, yearId;

        #endregion

        #region Propiedades

        public ObservableCollection<MonthItemViewModel> Months { get; set; }

        public ObservableCollection<YearItemViewModel> Years { get; set; }

        public ObservableCollection<EvaluationCriteriaViewModel> Criterias { get; set; }

        /// <summary>
        /// Starts empty. SendGoal copies FullName and Email for the chosen scorer and assistant out
        /// of this list, so a selected id needs a matching Id here for those fields to be filled.
        /// </summary>
        public ObservableCollection<UserItemViewModel> Users { get; set; }

        /// <summary>
        /// This is a plain auto-property with no change notification. SendGoal requires it to be
        /// non-empty and sends it as the score's Reason.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Each bound setter raises PropertyChanged only when the value actually changes, so
        /// assigning the same value (for example, resetting MonthId from 0 to 0) notifies nothing.
        /// </summary>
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

        public string ScorerId
        {
            get { return scorerId; }

            set
            {
                if (scorerId != value)
                {
                    scorerId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScorerId)));
                }
            }
        }

        public string AssistantId
        {
            get { return assistantId; }

            set
            {
                if (assistantId != value)
                {
                    assistantId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AssistantId)));
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        public int MonthId
        {
            get
            {
                return monthId;
            }
            set
            {
                if (monthId != value)
                {
                    monthId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MonthId)));
                }
            }
        }

        public int YearId
        {
            get
            {
                return yearId;
            }
            set
            {
                if (yearId != value)
                {
                    yearId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(YearId)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// The collections are created before LoadMonths and LoadYears run, because both methods
        /// add into Months and Years. Each new instance gets its own set of twelve months and six
        /// years.
        /// </summary>
        public AdminItemViewModel()
        {
            Criterias = new ObservableCollection<EvaluationCriteriaViewModel>();
            Users = new ObservableCollection<UserItemViewModel>();
            Months = new ObservableCollection<MonthItemViewModel>();
            Years = new ObservableCollection<YearItemViewModel>();

            apiService = new ApiService();
            dataService = new DataService();
            dialogService = new DialogService();
            navigationService = new NavigationService();
            validationService = new ValidationService();

            LoadMonths();
            LoadYears();
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Ids run from 1 to 12 in calendar order, and MonthId is passed as-is to GetMonthScorer.
        /// That leaves 0 free to mean no selection.
        /// </summary>
        void LoadMonths()
        {
            Months.Add(new MonthItemViewModel { Id = 1, Description = "Enero" });
            Months.Add(new MonthItemViewModel { Id = 2, Description = "Febrero" });
            Months.Add(new MonthItemViewModel { Id = 3, Description = "Marzo" });
            Months.Add(new MonthItemViewModel { Id = 4, Description = "Abril" });
            Months.Add(new MonthItemViewModel { Id = 5, Description = "Mayo" });
            Months.Add(new MonthItemViewModel { Id = 6, Description = "Junio" });
            Months.Add(new MonthItemViewModel { Id = 7, Description = "Julio" });
            Months.Add(new MonthItemViewModel { Id = 8, Description = "Agosto" });
            Months.Add(new MonthItemViewModel { Id = 9, Description = "Septiembre" });
            Months.Add(new MonthItemViewModel { Id = 10, Description = "Octubre" });
            Months.Add(new MonthItemViewModel { Id = 11, Description = "Noviembre" });
            Months.Add(new MonthItemViewModel { Id = 12, Description = "Diciembre" });
        }

        /// <summary>
        /// Id and Description are both the year itself, so Id 2019 shows 2019. Only 2017 through
        /// 2022 can be chosen.
        /// </summary>
        void LoadYears()
        {
            Years.Add(new YearItemViewModel { Id = 2017, Description = 2017 });
            Years.Add(new YearItemViewModel { Id = 2018, Description = 2018 });
            Years.Add(new YearItemViewModel { Id = 2019, Description = 2019 });
            Years.Add(new YearItemViewModel { Id = 2020, Description = 2020 });
            Years.Add(new YearItemViewModel { Id = 2021, Description = 2021 });
            Years.Add(new YearItemViewModel { Id = 2022, Description = 2022 });
        }

        #endregion

        #region Comandos

        /// <summary>
        /// Each read of the property builds a new RelayCommand around SendScores.
        /// </summary>
        public ICommand SendNotificationScores
        {
            get
            {
                return new RelayCommand(SendScores);
            }
        }

        /// <summary>
        /// Because this handler is async void, the command fires and forgets. Exceptions are caught
        /// here and shown as an error dialog instead of propagating to the caller.
        /// </summary>
        async void SendScores()
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();

                // This is checked before IsRunning is set, so the early return leaves the busy
                // flag untouched.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                IsRunning = true;

                // On an invalid token, the flag is cleared before the one-second pause and the
                // LogoutPage navigation, and the expiry message is awaited first.
                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    IsRunning = false;
                    await Task.Delay(1000);
                    await navigationService.Navigate("LogoutPage");
                    return;
                }

                // The year is checked before the month, so with neither chosen only the year
                // warning appears.
                if (YearId == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un año");
                    IsRunning = false;
                    return;
                }

                if (MonthId == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un mes");
                    IsRunning = false;
                    return;
                }

                // The last argument is passed through unchanged. It is the only difference from
                // SendScoresAllUsers, which sends a different value.
                var response = await apiService.GetMonthScorer<Goleador>("Scores", "GetMonthScorer", mainViewModel.Token, MonthId, YearId, "NHSM");

                // A non-empty list returns to the previous page silently. An empty list warns
                // first and then returns. A null response leaves the user on this page with no
                // message.
                if (response != null && response.Count > 0)
                {
                    await navigationService.Back();
                }
                else if (response != null && response.Count == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "No existen registros para el mes y año seleccionados");
                    await navigationService.Back();
                }

                IsRunning = false;

                // Clearing both selections after a request means the next send must pick a month
                // and year again. The catch block does not clear them.
                MonthId = 0;
                YearId = 0;

            }
            catch (Exception e)
            {
                // Any exception, from the API call or from navigation, is shown by its message and
                // the busy flag is cleared. The selections stay as they were.
                await dialogService.ShowMessage("Error", e.Message);
                IsRunning = false;
            }
        }

        /// <summary>
        /// Same flow as SendNotificationScores; the handler differs only in the final
        /// GetMonthScorer argument.
        /// </summary>
        public ICommand SendNotificationScoresAllUsers
        {
            get
            {
                return new RelayCommand(SendScoresAllUsers);
            }
        }

        async void SendScoresAllUsers()
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                IsRunning = true;

                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    IsRunning = false;
                    await Task.Delay(1000);
                    await navigationService.Navigate("LogoutPage");
                    return;
                }

                if (YearId == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un año");
                    IsRunning = false;
                    return;
                }

                if (MonthId == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un mes");
                    IsRunning = false;
                    return;
                }

                // Same call as in SendScores except for the last argument. The response handling
                // and the reset of MonthId and YearId are identical.
                var response = await apiService.GetMonthScorer<Goleador>("Scores", "GetMonthScorer", mainViewModel.Token, MonthId, YearId, "NHAUSM");

                if (response != null && response.Count > 0)
                {
                    await navigationService.Back();
                }
                else if (response != null && response.Count == 0)
                {
                    await dialogService.ShowMessage("Advertencia", "No existen registros para el mes y año seleccionados");
                    await navigationService.Back();
                }

                IsRunning = false;

                MonthId = 0;
                YearId = 0;

            }
            catch (Exception e)
            {
                await dialogService.ShowMessage("Error", e.Message);
                IsRunning = false;
            }
        }

        /// <summary>
        /// Builds a new RelayCommand around SendGoal on every read.
        /// </summary>
        public ICommand SendGoalCommand
        {
            get
            {
                return new RelayCommand(SendGoal);
            }
        }

        /// <summary>
        /// Validates, in this order, the two selected users, the once-per-24-hours rule, the
        /// criterion and the comment. It then posts one ScoreAdminRequest holding the score and
        /// both users' details.
        /// </summary>
        async void SendGoal()
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                IsRunning = true;

                if (!validationService.ValidationToken())
                {
                    await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                    IsRunning = false;
                    await Task.Delay(1000);
                    await navigationService.Navigate("LogoutPage");
                    return;
                }

                // The scorer is checked before the assistant, so with both empty only the scorer
                // warning appears.
                if (String.IsNullOrEmpty(ScorerId))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un usuario anotador");
                    IsRunning = false;
                    return;
                }

                if (String.IsNullOrEmpty(AssistantId))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un usuario asistente");
                    IsRunning = false;
                    return;
                }

                // This is plain string equality, so ids that differ only in letter case are
                // treated as different users here.
                if (ScorerId == AssistantId)
                {
                    await dialogService.ShowMessage("Advertencia", "El usuario anotador no puede ser el mismo asistente");
                    IsRunning = false;
                    return;
                }

                // Because && binds tighter than ||, this reads as (scorer is the logged user) or
                // (assistant is the logged user). The emptiness tests are already settled by the
                // earlier returns. For example, a ScorerId equal to UserLoged.UserId is rejected
                // even when AssistantId is someone else.
                if (!String.IsNullOrEmpty(ScorerId) && ScorerId == mainViewModel.UserLoged.UserId || !String.IsNullOrEmpty(AssistantId) && AssistantId == mainViewModel.UserLoged.UserId)
                {
                    await dialogService.ShowMessage("Advertencia", "No puedes evaluarte tu mismo, FUCK YOU");
                    IsRunning = false;
                    return;
                }

                // Any non-null result is taken as an existing score for this scorer and assistant
                // pair, and blocks the request; only a null result lets validation continue. This
                // remote lookup runs before the criterion and comment checks, so those warnings
                // appear only after it returns null.
                var resp = await apiService.GetScorePerDay<ScoreRequest>("Scores", "GetScorePerDay", mainViewModel.Token, ScorerId, AssistantId);

                if (resp != null)
                {
                    await dialogService.ShowMessage("Advertencia", "Solo se puede registrar un gol por usuario cada 24 horas");
                    IsRunning = false;
                    return;
                }

                if (String.IsNullOrEmpty(CriteriaId))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes seleccionar un criterio de evaluación");
                    IsRunning = false;
                    return;
                }

                if (String.IsNullOrEmpty(Comments))
                {
                    await dialogService.ShowMessage("Advertencia", "Debes argumentar la calificación");
                    IsRunning = false;
                    return;
                }

                // If no Users entry has the selected Id, userScorer is sent with every field left
                // at its default, UserId included; the same holds for userAssistant below.
                UserRequest userScorer = new UserRequest();
                var scorerItem = Users.Where(u => u.Id == ScorerId).FirstOrDefault();
                if (scorerItem != null)
                {
                    userScorer.UserId = ScorerId;
                    userScorer.DisplayName = scorerItem.FullName;
                    userScorer.Email = scorerItem.Email;
                    userScorer.RolType = "guest_account";
                    userScorer.RegistrationDatetime = DateTime.UtcNow;
                }

                UserRequest userAssistant = new UserRequest();
                var assistantItem = Users.Where(u => u.Id == AssistantId).FirstOrDefault();
                if (assistantItem != null)
                {
                    userAssistant.UserId = AssistantId;
                    userAssistant.DisplayName = assistantItem.FullName;
                    userAssistant.Email = assistantItem.Email;
                    userAssistant.RolType = "guest_account";
                    userAssistant.RegistrationDatetime = DateTime.UtcNow;
                }

                // ScoreId is the upper-case string form of a new GUID. Every timestamp built in
                // this method uses UTC.
                ScoreRequest score = new ScoreRequest
                {
                    ScoreId = Guid.NewGuid().ToString().ToUpper(),
                    ScorerId = ScorerId,
                    AssistantId = AssistantId,
                    CriteriaId = CriteriaId,
                    Reason = Comments,
                    AssignedBy = "manager_account",
                    CreationDatetime = DateTime.UtcNow,
                };

                // The score and both user records travel together in one request, so the API
                // receives the user details alongside the score.
                ScoreAdminRequest scoreAdmin = new ScoreAdminRequest
                {
                    Score = score,
                    UserScorer = userScorer,
                    UserAssistant = userAssistant,
                };

                var response = await apiService.PostScoreAdmin<ScoreAdminRequest>("Scores", "PostScoreAdmin", mainViewModel.Token, scoreAdmin);

                // A failed post shows the API's message and keeps the page open with the
                // selections intact, so the user can send again.
                if (!response.IsSuccess)
                {
                    await dialogService.ShowMessage("Error", response.Message);
                    IsRunning = false;
                    return;
                }

                // Only a successful post returns to the previous page. The selected ids and
                // Comments are not cleared.
                await navigationService.Back();

                IsRunning = false;
            }
            catch (Exception e)
            {
                await dialogService.ShowMessage("Error", e.Message);
                IsRunning = false;
            }
        }


        #endregion
    }
}
