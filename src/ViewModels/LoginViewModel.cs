/*
 * Signs a user in through the platform IAuthenticator, then gathers what
 * NavigationService.SetUsersPage receives. Login acquires two tokens, one for the Graph resource
 * and one for the list service. It stores the service token with its expiry, registers the user
 * with the API when unknown, and saves the user record locally. It then collects the user's goal
 * count, a phrase of the day, a profile picture, the Graph user list and the latest scores, and
 * passes them with both authentication results to SetUsersPage. Once IsRunning is set, every early
 * stop clears it, and any exception is shown as an error dialog.
 */
using AlsaLix.Classes;
using AlsaLix.Interfaces;
using AlsaLix.Models;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Plugin.Connectivity;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Xamarin.Forms;

namespace AlsaLix.ViewModels
{
    using GalaSoft.MvvmLight.Command;
    using System;
    using static Xamarin.Forms.Device;

    public class LoginViewModel : INotifyPropertyChanged
    {

        #region Atributos

        /// <summary>
        /// These are static settings shared by every instance and passed to each Authenticate call,
        /// along with the Graph API version.
        /// </summary>
        public static string clientId = "<client-id>";
        public static string tenant = "tenant.example";
        /// <summary>
        /// Computed once at type initialization from tenant, so changing tenant later at runtime
        /// does not change authority.
        /// </summary>
        public static string authority = string.Format("https://login.microsoftonline.com/{0}", tenant);
        public static string returnUri = "http://DirectorySearcher";
        public static string graphApiVersion = "1.6";

        public static string graphResourceUri = "https://graph.windows.net";
        /// <summary>
        /// This is the resource for the second Authenticate call. The token issued for it is the
        /// one stored in TokenService and sent on every ApiService call.
        /// </summary>
        const string listResourceId = "https://tenant.example/TodoListService";

        /// <summary>
        /// authResult holds the Graph token, used for the user's picture and the user list.
        /// authResultService holds the list service token.
        /// </summary>
        private AuthenticationResult authResult;
        private AuthenticationResult authResultService;

        DialogService dialogService;

        private bool isRunning;

        NavigationService navigationService;
        GraphService graphService;
        ApiService apiService;
        DataService dataService;
        ValidationService validationService;

        /// <summary>
        /// Holds the picture returned by GraphService when none is found on disk.
        /// </summary>
        private Image image;
        #endregion

        #region Propiedades
        public string User
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public bool IsRemembered
        {
            get;
            set;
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

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Only creates service instances; no sign-in work starts until LoginCommand runs.
        /// </summary>
        public LoginViewModel()
        {
            dialogService = new DialogService();
            navigationService = new NavigationService();
            graphService = new GraphService();
            apiService = new ApiService();
            dataService = new DataService();
            validationService = new ValidationService();
        }

        #endregion

        #region Commands

        public ICommand LoginCommand
        {
            get
            {
                return new RelayCommand(Login);
            }
        }

        /// <summary>
        /// This is an async void command handler, so exceptions thrown anywhere in the sequence are
        /// caught below and shown as a dialog.
        /// </summary>
        async void Login()
        {
            try
            {
                // This is checked before IsRunning is set, so there is no busy state to clear on
                // this return.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                    return;
                }

                ImageSource imageSourceUserLoged = null;

                var userLocal = new UserRequest();

                IsRunning = true;

                var auth = DependencyService.Get<IAuthenticator>();
                this.authResult = await auth.Authenticate(authority, graphResourceUri, clientId, returnUri);

                // A null result ends the login silently, with no message.
                if (this.authResult == null)
                {
                    IsRunning = false;
                    return;
                }

                // The name is the given name and family name joined by one space. UniqueId becomes
                // the user id, which is upper-cased wherever it is stored or sent, except in the
                // existence lookup below.
                string userName = authResult.UserInfo.GivenName + " " + authResult.UserInfo.FamilyName;
                string userId = authResult.UserInfo.UniqueId;
                string email = authResult.UserInfo.DisplayableId;

                //obtengo el accesstoken del usuario logeado para el servicio
                if (!string.IsNullOrEmpty(this.authResult.AccessToken))
                {
                    // The second token is requested only when the Graph token is non-empty. When
                    // it is empty, the whole block is skipped and Login ends with no navigation.
                    this.authResultService = await auth.Authenticate(authority, listResourceId, clientId, returnUri);
                    //verifico que regrese el access token del servicio
                    if (this.authResultService == null)
                    {
                        IsRunning = false;
                        return;
                    }

                    //guardo el accesstoken del servicio y su tiempo de expiracion
                    var tokenService = new TokenService
                    {
                        AccessToken = this.authResultService.AccessToken,
                        ExpiresOn = this.authResultService.ExpiresOn.UtcDateTime.AddHours(-5),
                    };

                    // The stored expiry is the service token's UTC expiry moved back five hours,
                    // so 18:00 UTC is saved as 13:00. ValidationToken is checked right after this
                    // insert.
                    this.dataService.InsertToken(tokenService);

                    //verifico que el access token del servicio sea valido, de no ser asi envia notificacion de sesion cerrada
                    if (!validationService.ValidationToken())
                    {
                        // On failure, the token cache of a new AuthenticationContext for the same
                        // authority is cleared before stopping.
                        await dialogService.ShowMessage("Token", "Su sesión ha expirado");
                        var authenticationContext = new AuthenticationContext(authority);
                        authenticationContext.TokenCache.Clear();
                        IsRunning = false;
                        return;
                    }

                    //consulto a la api si existe el usuario logeado
                    var existUser = await apiService.Get<UserRequest>(
                        "Users",
                        authResultService.AccessToken,
                        userId);

                    // si no lo encuentro en la sercvice lo registro
                    if (existUser == null)
                    {
                        // A user unknown to the API is registered as guest_account with an
                        // upper-cased id and local time. This record is what gets saved locally
                        // below.
                        UserRequest userToSave = new UserRequest
                        {
                            UserId = userId.ToUpper(),
                            DisplayName = userName,
                            Email = email,
                            RolType = "guest_account",
                            RegistrationDatetime = DateTime.Now,
                        };

                        var response = await apiService.Post<UserRequest>(
                            "Users",
                            authResultService.AccessToken,
                            userToSave);

                        // A failed registration stops the login and shows the API's message, and
                        // no user record is saved locally.
                        if (!response.IsSuccess)
                        {
                            await dialogService.ShowMessage("Error", response.Message);
                            IsRunning = false;
                            return;
                        }

                        //guardo el usuario local
                        userLocal = userToSave;
                    }

                    // Goal is set only for a positive count, so a zero leaves userLoged.Goal
                    // untouched.
                    int goals = 0;

                    User userLoged = new User
                    {
                        Id = userId.ToUpper(),
                        FullName = userName,
                        Email = email,
                    };

                    //consulto las anotaciones del usuario logeado

                    goals = await apiService.GetGoalPerUsers(
                        "Scores",
                        "GetGoalPerUsers",
                        authResultService.AccessToken,
                        userLoged.Id);

                    if (goals > 0)
                    {
                        userLoged.Goal = goals;
                    }
                    
                    //Consulta la frase del dia 
                    var phraseOfDay = await apiService.GetPhraseOfDay<PhraseForDay>(
                        "PhraseForDays",
                        "GetPhraseForDayRandom",
                        authResultService.AccessToken);

                    // Takes the first phrase in the returned list as the phrase of the day.
                    if(phraseOfDay != null)
                    {
                        userLoged.PhraseOfDay = phraseOfDay.FirstOrDefault().Description;
                    }

                    //obtengo foto del usuario logeado
                    var urlPictureUserLoged = DependencyService.Get<IFileUtility>().GetPictureFromDisk(userLoged.Id);

                    // si la foto no esta en el disco la consulto en el servicio
                    if (!string.IsNullOrEmpty(urlPictureUserLoged))
                    {
                        // The picture lookup order is a file on disk for the upper-cased id, then
                        // Graph, then the bundled ic_users.png.
                        imageSourceUserLoged = ImageSource.FromFile(urlPictureUserLoged);
                    }
                    else
                    {
                        // Obtengo las foto del usuario logeado
                        this.image = await this.graphService.GetImageUserLoged(graphResourceUri, this.authResult, userLoged.Id, graphApiVersion);

                        if (this.image.Source != null)
                        {
                            imageSourceUserLoged = this.image.Source;
                        }
                    }

                    //si despues de haber buscado en el disco y en graph no encuentra foto coloco la de por defaultr
                    if (imageSourceUserLoged == null)
                    {
                        imageSourceUserLoged = ImageSource.FromFile("ic_users.png");
                    }

                    userLoged.ImageSource = imageSourceUserLoged;

                    // The locally saved record and the role come from the API's existing record
                    // when there is one, with its id upper-cased. Otherwise they come from the
                    // newly registered record.
                    if (existUser == null)
                    {
                        dataService.InsertUser(userLocal);
                        userLoged.RolType = userLocal.RolType;
                    }
                    else
                    {
                        existUser.UserId = userId.ToUpper();
                        dataService.InsertUser(existUser);
                        userLoged.RolType = existUser.RolType;
                    }

                    //obtengo el page users de Graph y se lo paso
                    var listusers = await graphService.GetAllUsers(graphResourceUri, authResult, graphApiVersion);

                    // Without the Graph user list, the login stops before the last-scores call and
                    // SetUsersPage is never reached.
                    if (listusers == null)
                    {
                        IsRunning = false;
                        return;
                    }

                    //consulto ultimas anotaciones
                    var lastscores = await apiService.GetLastScores<LastScores>(
                        "Scores",
                        "GetLastScores",
                        userLoged.Id,
                        authResultService.AccessToken);

                    // Hands the user list, authority, both authentication results, the assembled
                    // user and the last scores to NavigationService in one call.
                    navigationService.SetUsersPage(listusers, authority, authResultService, userLoged, authResult, lastscores);

                }
                // Reached both after SetUsersPage and when the Graph token was empty.
                IsRunning = false;
            }
            catch (System.Exception e)
            {
                await dialogService.ShowMessage("Error", e.Message);
                IsRunning = false;
            }
        }

        #endregion
    }
}
