/*
 * Holds the screen state shared by the pages: the signed-in user, the colleague list, score lists,
 * evaluation criteria and the master-page menu, exposed through properties that raise
 * PropertyChanged for binding. Sign-in code passes in the authority, the tokens and the user
 * (SetAuthority, SetAuthentication, LoadUser). LoadUsers(list, false) then builds a private
 * colleague cache that LoadUsers(), LoadDataAdmin, LoadImages and clearing the search filter all
 * read. LoadCriterias fetches criteria from the API with Token and then fills the admin view. The
 * async loaders raise IsRunning or IsRunningScore around their work and reset the flags in their
 * catch blocks before showing the error text.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Classes;
using AlsaLix.Interfaces;
using AlsaLix.Models;
using AlsaLix.Services;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AlsaLix.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        #region Elements
        /// <summary>
        /// Search text bound to the page; it is only applied when SearchUserCommand runs, while
        /// emptying it restores the full list.
        /// </summary>
        private string userfilter;

        private bool isActive;

        private bool isRunning;

        private bool isRunningScore;

        private bool isEnabled;

        /// <summary>
        /// Colleagues sorted by FullName, without the signed-in user and without entries whose
        /// JobTitle contains "Role is undefined". It stays null until LoadUsers(list, false) runs,
        /// and LoadUsers(), LoadDataAdmin and LoadImages read it directly, so that call must come
        /// first.
        /// </summary>
        private List<User> usersCache;

        /// <summary>
        /// Receives each photo result from graphService.GetImage inside LoadImages.
        /// </summary>
        private Image image;

        /// <summary>
        /// Set by SetAuthority and read by SingOut to build the AuthenticationContext whose token
        /// cache is cleared.
        /// </summary>
        public string _authority;
        /// <summary>
        /// Result whose AccessToken becomes Token, which is sent with every apiService call.
        /// </summary>
        private AuthenticationResult authResultService;

        /// <summary>
        /// Second sign-in result, passed to graphService.GetImage when fetching photos.
        /// </summary>
        private AuthenticationResult authResult;

        private NavigationService navigationService;

        private DialogService dialogService;

        private ApiService apiService;

        private GraphService graphService;

        /// <summary>
        /// Version and resource passed with authResult to graphService.GetImage.
        /// </summary>
        public static string graphApiVersion = "1.6";

        public static string graphResourceUri = "https://graph.windows.net";
        #endregion

        #region Publics Elements

        public MainViewModel()
        {
            // Every construction overwrites the static instance, so GetInstance returns the most
            // recently built object, not necessarily the first.
            instance = this;
            image = new Xamarin.Forms.Image();
            Login = new LoginViewModel();
            CurrentUser = new UserItemViewModel();
            CurrentAdmin = new AdminItemViewModel();
            UserLoged = new UserLogedViewModel();
            Menu = new ObservableCollection<MenuItemViewModel>();
            Users = new ObservableCollection<UserItemViewModel>();
            Scores = new ObservableCollection<UserItemViewModel>();
            Criterias = new ObservableCollection<EvaluationCriteriaViewModel>();
            LastScores = new ObservableCollection<ScoreItemViewModel>();
            navigationService = new NavigationService();
            dialogService = new DialogService();
            apiService = new ApiService();
            graphService = new GraphService();
            // Only IsEnabled starts true; IsActive, IsRunning and IsRunningScore start false.
            IsEnabled = true;
        }

        private ObservableCollection<UserItemViewModel> userItems = new ObservableCollection<UserItemViewModel>();

        private ObservableCollection<UserItemViewModel> scores;

        private ObservableCollection<ScoreItemViewModel> lastScores;

        public ObservableCollection<UserItemViewModel> Users
        {

            get
            {
                return userItems;
            }
            set
            {
                if (userItems != value)
                {
                    userItems = value;
                    // Users, Scores and LastScores raise a change notification when replaced, so
                    // these lists are swapped for a new collection instead of being edited in place.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Users"));
                }
            }
        }

        public ObservableCollection<UserItemViewModel> Scores
        {
            get
            {
                return scores;
            }
            set
            {
                if (scores != value)
                {
                    scores = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Scores"));
                }
            }
        }

        public ObservableCollection<MenuItemViewModel> Menu { get; set; }

        public ObservableCollection<EvaluationCriteriaViewModel> Criterias { get; set; }

        public ObservableCollection<ScoreItemViewModel> LastScores
        {
            get
            {
                return lastScores;
            }
            set
            {
                if (lastScores != value)
                {
                    lastScores = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastScores"));
                }
            }
        }

        public UserItemViewModel CurrentUser { get; set; }

        public AdminItemViewModel CurrentAdmin { get; set; }

        public LoginViewModel Login { get; set; }

        public UserLogedViewModel UserLoged { get; set; }

        public string Token { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Clearing the filter calls LoadUsers(usersCache, true), which ignores its list argument
        /// and rebuilds Users from the cache.
        /// </summary>
        public string UserFilter
        {
            get
            {
                return userfilter;
            }
            set
            {
                if (userfilter != value)
                {
                    userfilter = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserFilter"));

                    if (string.IsNullOrEmpty(userfilter))
                    {
                        LoadUsers(usersCache, true);
                    }
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRunning"));
                }
            }
        }

        public bool IsRunningScore
        {
            get
            {
                return isRunningScore;
            }

            set
            {
                if (isRunningScore != value)
                {
                    isRunningScore = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRunningScore"));
                }
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }
        
        private static MainViewModel instance;

        public event PropertyChangedEventHandler PropertyChanged;

        //Obtiene la instancia
        public static MainViewModel GetInstance()
        {
            if (instance == null)
            {
                instance = new MainViewModel();
            }
            return instance;
        }

        /// <summary>
        /// Assigns a new collection so the Scores notification fires; an already empty list is left
        /// alone and raises nothing.
        /// </summary>
        public void ClearScoreList()
        {
            if (Scores.Count > 0)
            {
                Scores = new ObservableCollection<UserItemViewModel>();
            }
        }

        //Carga los items de evaluaación posibles
        public async void LoadCriterias()
        {
            var criteria = new List<EvaluationCriteria>();

            // Without a connection it returns before any API call, so Criterias and the admin view
            // stay as they were.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await dialogService.ShowMessage("Error", "Conexión a internet no disponible");
                return;
            }

           criteria = await apiService.Get<EvaluationCriteria>("EvaluationCriterias", Token);

            // An empty API result keeps the previous criteria; in both cases LoadDataAdmin still
            // runs.
            if (criteria.Count > 0)
            {
                Criterias.Clear();

                foreach (var item in criteria.OrderBy(c => c.Name))
                {
                    // Criteria are added sorted by Name, with CriteriaId stored upper-cased.
                    Criterias.Add(new EvaluationCriteriaViewModel
                    {
                        CriteriaId = item.CriteriaId.ToUpper(),
                        Name = item.Name
                    });
                }
            }

            // Needs usersCache to be filled already, since LoadDataAdmin reads it directly.
            LoadDataAdmin();
        }

        //Carga el menu de la master page
        public void LoadMenu()
        {
            // A new collection is built on each call; Menu raises no change notification, so a
            // binding only sees it if it reads Menu after this call.
            Menu = new ObservableCollection<MenuItemViewModel>();

            Menu.Add(new MenuItemViewModel
            {
                Icon = "icono_anotaungol.png",
                Title = "Anota un Gol",
                FontColor = "#7ba64d",
                PageName = "UserPage"
            });

            Menu.Add(new MenuItemViewModel
            {
                Icon = "icono_goleadores.png",
                Title = "Goleadores",
                FontColor = "#E1E7E8",
                PageName = "ScoresPage"
            });

            // RolType is checked with a case-sensitive substring test. A manager gets six entries
            // in the order UserPage, ScoresPage, AdminScoresPage, LastScoresPage, AdminPage,
            // LogoutPage; anyone else gets four.
            if (!string.IsNullOrEmpty(UserLoged.RolType) && UserLoged.RolType.Contains("manager_account"))
            {
                Menu.Add(new MenuItemViewModel
                {
                    Icon = "icono_golesdirigidos.png",
                    Title = "Goles dirigidos",
                    FontColor = "#E1E7E8",
                    PageName = "AdminScoresPage"
                });
            }

            Menu.Add(new MenuItemViewModel
            {
                Icon = "icono_ultimos_goles.png",
                Title = "Mis últimos goles",
                FontColor = "#E1E7E8",
                PageName = "LastScoresPage"
            });
            
            if (!string.IsNullOrEmpty(UserLoged.RolType) && UserLoged.RolType.Contains("manager_account"))
            {
                Menu.Add(new MenuItemViewModel
                {
                    Icon = "icono_administracion.png",
                    Title = "Notificaciones",
                    FontColor = "#E1E7E8",
                    PageName = "AdminPage"
                });
            }

            Menu.Add(new MenuItemViewModel
            {
                Icon = "icono_cerrarsesion.png",
                Title = "Cerrar sesión",
                FontColor = "#E1E7E8",
                PageName = "LogoutPage"
            });
        }

        //Carga lista de usuarios cacheados
        public async void LoadUsers(List<User> users, bool isfilter)
        {
            // With isfilter false, it copies the signed-in user's phone, job title and department
            // from the list, builds or refreshes the cache, then shows it. With isfilter true, the
            // list is not read; the cache is shown again while the busy flags are raised.
            try
            {
                // Empties the bound collection in place first; LoadUsers() then replaces it with a
                // new one.
                Users.Clear();

                if (isfilter == false)
                {
                    //Obtener datos del usuario login
                    var userLoged = users.Where(u => u.Id.ToUpper() == UserLoged.UserId.ToUpper()).FirstOrDefault();
                    // Matching on Id ignores case through ToUpper, so UserLoged.UserId must be set
                    // by LoadUser first; a null there throws, and the catch shows the message.
                    if (userLoged != null)
                    {
                        UserLoged.Phone = userLoged.Phone;
                        UserLoged.JobTitle = userLoged.JobTitle;
                        UserLoged.Department = userLoged.Department;
                    }

                    //Obtener cache de la lista
                    if (usersCache == null || usersCache.Count == 0)
                    {
                        // Example: 10 input users, one of them the signed-in user and two whose
                        // JobTitle contains "Role is undefined", give a cache of 7 sorted by
                        // FullName. A null JobTitle throws and ends in the catch.
                        usersCache = users.Where(u => u.Id.ToUpper() != UserLoged.UserId.ToUpper() && !u.JobTitle.Contains("Role is undefined")).OrderBy(u => u.FullName).ToList<User>();
                    }
                    else
                    {
                        // The cache is rebuilt only when its size differs from the colleagues of the
                        // input (without the signed-in user and undefined roles), or when it holds
                        // the signed-in user. Otherwise it keeps the cache and its photos.
                        if (usersCache.Count > 0)
                        {
                            // Example: with 7 cached, an input giving 7 colleagues keeps the old
                            // entries and their photos even if the names changed. An input giving
                            // 8 rebuilds the cache, and ImageSource then comes from the new input.
                            if(usersCache.Count != users.Count(u => u.Id.ToUpper() != UserLoged.UserId.ToUpper() && !u.JobTitle.Contains("Role is undefined")) || usersCache.Any(u => u.Id.ToUpper() == UserLoged.UserId.ToUpper()))
                            {
                                //Apartir de la segunda ocacion se ordena la lista
                                usersCache = users.Where(u => u.Id.ToUpper() != UserLoged.UserId.ToUpper() && !u.JobTitle.Contains("Role is undefined")).OrderBy(u => u.FullName).ToList<User>();
                            }
                        }
                    }

                    // Rebuilds the bound Users from the cache, replacing the collection cleared
                    // above.
                    LoadUsers();
                }
                else
                {
                    // Busy flags show progress and disable the page while the list is rebuilt.
                    IsRunning = true;
                    IsActive = false;
                    IsEnabled = false;

                    if (Device.OS == TargetPlatform.Android)
                    {
                        // On Android only, the busy state stays up for an extra 2000 ms before the
                        // rebuild.
                        await Task.Delay(2000);
                    }

                    LoadUsers();

                    IsRunning = false;
                    IsActive = true;
                    IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Restores the flags so the page is not left disabled, then shows the exception
                // text.
                IsActive = true;
                IsRunning = false;
                IsEnabled = true;
                await dialogService.ShowMessage("Error", ex.Message);
            }
        }

        //Carga lista de usuarios
        public void LoadUsers()
        {
            //Se carga la lista de manera dinámica.
            List<UserItemViewModel> userVM = usersCache.Select(
              user => new UserItemViewModel
              {
                  FullName = user.FullName,
                  FirstName = user.FirstName,
                  LastName = user.LastName,
                  Email = user.Email,
                  City = user.City,
                  Phone = user.Phone,
                  JobTitle = user.JobTitle,
                  Department = user.Department,
                  Id = user.Id.ToUpper(),
                  Comments = user.Comments,
                  ImageSource = user.ImageSource
              }
            ).ToList<UserItemViewModel>();

            // Each item gets an upper-cased Id and the ImageSource stored in the cache, so photos
            // that LoadImages already saved show up again after a rebuild.
            Users = new ObservableCollection<UserItemViewModel>(userVM);
        }

        //Carga lista de usuaaios para el administrador
        public void LoadDataAdmin()
        {
            // The admin view gets Criterias as they stand when this runs, which after
            // LoadCriterias is the sorted list just loaded.
            CurrentAdmin.Criterias = Criterias;
            
            //Se carga la lista de manera dinámica.
            List<UserItemViewModel> userVM = usersCache
                .Select(user => new UserItemViewModel
              {
                  FullName = user.FullName,
                  Email = user.Email,
                  City = user.City,
                  JobTitle = user.JobTitle,
                  Id = user.Id.ToUpper()
              }).Where(u => !u.JobTitle.Contains("Role is undefined")).ToList<UserItemViewModel>();

            // Admin items carry only name, email, city, job title and Id; the undefined-role
            // filter repeats the rule the cache was already built with.
            CurrentAdmin.Users = new ObservableCollection<UserItemViewModel>(userVM);
        }

        //Proceso para cargar la lista de los últimos goles
        public async void LastUserScores(List<LastScores> lastScores)
        {
            try
            {
                // A null or empty input leaves LastScores unchanged and never raises
                // IsRunningScore.
                if (lastScores != null && lastScores.Count > 0)
                {
                    IsRunningScore = true;
                    // IsRunningScore stays true for two seconds before the new list is assigned.
                    await Task.Delay(2000);

                    var lastScoresVM = lastScores.Select(score => new ScoreItemViewModel
                    {
                        Assistant = score.Assistant,
                        Comment = score.Comment,
                        DateScore = score.DateScore
                    }).ToList<ScoreItemViewModel>();

                    // Replacing the collection raises the LastScores notification.
                    LastScores = new ObservableCollection<ScoreItemViewModel>(lastScoresVM);

                    IsRunningScore = false;
                }
            }
            catch (Exception ex)
            {
                IsRunningScore = false;
                await dialogService.ShowMessage("Error", ex.Message);
            }
        }

        //Pasar el authority de la pagina de login para ser usado en las demas páginas
        public void SetAuthority(string authority)
        {
            _authority = authority;
        }

        //Obtener los tokens generados por el login
        public void SetAuthentication(AuthenticationResult authenticationResult, AuthenticationResult authResult)
        {
            // The first result supplies the API token and expiry; the second is kept only for
            // Graph photo requests.
            this.authResultService = authenticationResult;
            this.authResult = authResult;
            // ExpiresOn is taken in UTC and moved back five hours, so an expiry of 17:00 UTC gives
            // an ExpirationDate of 12:00.
            Token = authResultService.AccessToken;
            //Ajustar fecha hora local
            ExpirationDate = authResultService.ExpiresOn.UtcDateTime.AddHours(-5);
        }

        //Cargar datos del usuario login
        public void LoadUser(User user)
        {
            // Must run before LoadUsers(list, false) and LoadMenu, which read UserId and RolType
            // from UserLoged.
            UserLoged.Email = user.Email;
            UserLoged.FullName = user.FullName;
            UserLoged.City = user.City;
            UserLoged.UserId = user.Id;
            UserLoged.PhraseOfDay = user.PhraseOfDay;
            UserLoged.RolType = user.RolType;
            UserLoged.Goal = user.Goal;
            UserLoged.ImageSource = user.ImageSource;
        }

        //Registrando dispositivos para recibir notificaciones push.
        public void RegisterDevice()
        {
            // Resolves the platform's IRegisterDevice implementation through DependencyService and
            // lets it do the registration.
            DependencyService.Get<IRegisterDevice>().RegisterDevice();
        }

        //Asignar imagenes como fuente de los usuarios
        public async void LoadImages()
        {
            try
            {
                // Busy flags stay up for the whole loop and are reset on success and in the catch.
                IsActive = false;
                IsRunning = true;

                if (Users.Count > 0)
                {
                    // A copy is walked, so a list rebuilt meanwhile does not stop the loop.
                    foreach (var user in Users.ToList())
                    {
                        // The await hands control back to the UI loop once for each user.
                        await Task.Delay(1);
                        ImageSource imageSourceUser = null;

                        //Evaluar la ruta de la imagen en el dispositivo
                        var path = DependencyService.Get<IFileUtility>().GetPictureFromDisk(user.Id);
                        //Evaluando la ruta
                        if (!string.IsNullOrEmpty(path))
                        {
                            // A picture found on disk is used first; Graph is queried only when no
                            // path comes back. Example: A has a file, B has a Graph photo and C
                            // has neither, so A gets the file, B gets the Graph image and C gets
                            // ic_users.png.
                            imageSourceUser = ImageSource.FromFile(path);
                        }
                        else
                        {
                            //Obtener imagen por el id del usuario
                            image = await graphService.GetImage(graphResourceUri, authResult, user.Id, graphApiVersion);
                            //Evaluar si tiene imagen
                            if (image.Source != null)
                            {
                                imageSourceUser = image.Source;
                            }
                        }
                        
                        if (imageSourceUser == null)
                        {
                            // Fallback icon when neither the disk nor Graph returned a picture.
                            imageSourceUser = ImageSource.FromFile("ic_users.png");
                        }

                        // Set both on the shown item and on its cache entry, so a later
                        // LoadUsers() rebuild from the cache keeps the photo.
                        user.ImageSource = imageSourceUser;

                        //Setear imagen nueva a la usercache
                        var userCache = usersCache.Where(uc => uc.Id.ToUpper() == user.Id.ToUpper()).FirstOrDefault();
                        // Users whose Id has no cache entry get their photo only on the shown
                        // item.
                        if (userCache != null)
                        {
                            userCache.ImageSource = imageSourceUser;
                        }

                        imageSourceUser = null;
                    }
                }

                IsActive = true;
                IsRunning = false;
            }
            catch (Exception ex)
            {
                IsActive = true;
                IsRunning = false;
                await dialogService.ShowMessage("Error", ex.Message);
            }
        }

        //Seteando el usuario del admin
        public void SetCurrentUser(UserItemViewModel userItemViewModel)
        {
            // Stores the chosen item as is; CurrentUser raises no change notification.
            CurrentUser = userItemViewModel;
        }
        #endregion

        #region Commands

        //Filtar por el nombre del usuario, de manera dinámica
        public ICommand SearchUserCommand
        {
            get
            {
                // Each read of the property creates a new RelayCommand around SearchUser.
                return new RelayCommand(SearchUser);
            }
        }

        /// <summary>
        /// Filters the collection currently shown, not the cache, so searches narrow step by step.
        /// With Ana, Andrés and Beto, "an" leaves Ana and Andrés, then "be" leaves none; only
        /// emptying UserFilter brings everyone back. Matching ignores case through ToUpper, and a
        /// filter that was never set throws into the catch.
        /// </summary>
        async void SearchUser()
        {
            try
            {
                IsRunning = true;
                IsActive = false;

                if (Device.OS == TargetPlatform.Android)
                {
                    // On Android only, the busy state is held two seconds before filtering.
                    await Task.Delay(2000);
                }

                Users = new ObservableCollection<UserItemViewModel>(
                        userItems.Where(
                            user => user.FullName.ToUpper().Contains(UserFilter.ToUpper())));

                IsRunning = false;
                IsActive = true;
            }
            catch (Exception ex)
            {
                IsRunning = false;
                IsActive = true;
                await dialogService.ShowMessage("Error", ex.Message);
            }
        }

        //Logout de la cuenta del usuario login
        public ICommand SingOutCommand
        {
            get
            {
                // Each read creates a new command bound to SingOut.
                return new RelayCommand(SingOut);
            }
        }

        /// <summary>
        /// Uses the authority passed to SetAuthority, which must be set before signing out.
        /// </summary>
        async void SingOut()
        {
            //Obtenemos la referencia a la clase AuthenticationContext
            var context = new AuthenticationContext(_authority);
            //Limpiar la cache de tokens
            context.TokenCache.Clear();

            // Only the context's token cache is cleared; Token, ExpirationDate, UserLoged and the
            // cached user list on this object keep their values after navigating to LogoutPage.
            await navigationService.Navigate("LogoutPage");

        }

        //Ir hacia la página maestra
        public ICommand GoToMainPage
        {
            get
            {
                // Each read creates a new command that calls BackToMasterPage.
                return new RelayCommand(BackToMasterPage);
            }
        }
        async void BackToMasterPage()
        {
            // Leaves the current page through NavigationService.BackToMainPage.
            await navigationService.BackToMainPage();
        }

        #endregion
    }
}
