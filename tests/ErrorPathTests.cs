/*
 * Tests of the warnings and error alerts that the app's jobs depend on. Each test runs on the
 * fresh server and data folder from AppTest. Most steps go through the screen. A few call view
 * models on the UI thread through FormsPlatform.Ui.Invoke, stop the server mid-test, or ask the
 * authenticator and GraphService directly, to reach cases the screen cannot.
 */
using System.IO;
using System.Linq;
using AlsaLix.Interfaces;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using PhoneStandIns;
using Xamarin.Forms;
using Xunit;

namespace AlsaLix.Tests
{
    /// <summary>
    /// The warnings and error paths that the jobs rest on.
    /// </summary>
    public class ErrorPathTests : AppTest
    {
        [Fact]
        public void AnUnknownAccountEndsInTheErrorAlert()
        {
            SignIn("nadie@tenant.example", "== AlsaLix ==");
            Assert.Contains(Screen.Alerts, alert => alert.StartsWith("Error: "));
        }

        [Fact]
        public void GoalFormWarnsOfEachMissingFieldAndOfASecondGoalWithin24Hours()
        {
            SignIn("ana.gomez@tenant.example");
            Screen.Run("tap Luis Herrera");
            // The warnings come in a fixed order: criterion first, then the reason. Each is
            // cleared by filling its field before the next tap.
            TapAlerts("icono_anota", "Advertencia: Debes seleccionar un criterio de evaluación");
            Screen.Run("pick criterio Innovación");
            TapAlerts("icono_anota", "Advertencia: Debes argumentar la calificación");
            Screen.Run("type texto Buen trabajo");
            Screen.Run("tap icono_anota");
            Shows("== Lista de usuarios ==");

            // A second goal for the same colleague right after the first is refused, and the form
            // stays open.
            Screen.Run("tap Luis Herrera");
            TapAlerts("icono_anota", "Advertencia: Solo se puede registrar un gol por usuario cada 24 horas");
            Assert.Contains("== Calificación ==", Screen.Render());
        }

        [Fact]
        public void ManagerGoalFormWarnsOfMissingUsersTheSameUserYourselfAndMissingFields()
        {
            SignIn("carlos.mendoza@tenant.example");
            Menu("Goles dirigidos");
            // Checks run in order: scorer, assistant, the same person in both roles, then
            // criterion and reason.
            TapAlerts("icono_anota", "Advertencia: Debes seleccionar un usuario anotador");
            Screen.Run("pick anotador \"Luis Herrera\"");
            TapAlerts("icono_anota", "Advertencia: Debes seleccionar un usuario asistente");
            Screen.Run("pick asistente \"Luis Herrera\"");
            TapAlerts("icono_anota", "Advertencia: El usuario anotador no puede ser el mismo asistente");

            Screen.Run("pick asistente \"Jorge Ramírez\"");
            TapAlerts("icono_anota", "Advertencia: Debes seleccionar un criterio de evaluación");
            Screen.Run("pick criterio Compromiso");
            TapAlerts("icono_anota", "Advertencia: Debes argumentar la calificación");

            // The pickers leave the manager out, so the form's own rule is asked directly.
            var admin = new AdminItemViewModel { ScorerId = Main.UserLoged.UserId, AssistantId = Luis };
            // The signed-in manager as scorer with another assistant trips the self-scoring rule,
            // which the pickers never allow reaching.
            FormsPlatform.Ui.Invoke(() => admin.SendGoalCommand.Execute(null));
            Alerted("Advertencia: No puedes evaluarte tu mismo, FUCK YOU");

            // A post that fails shows the error and ends the busy state.
            Screen.Run("type texto Cubrió el turno");
            // Stopping the server before the tap makes the post fail. The assertions then expect
            // an Error alert and no "(cargando...)" left on screen.
            server.StopAsync().GetAwaiter().GetResult();
            Screen.Run("tap icono_anota");
            Assert.Contains(Screen.Alerts, alert => alert.StartsWith("Error: "));
            Assert.DoesNotContain("(cargando...)", Screen.Render());
        }

        [Fact]
        public void NotificationsWarnOfAMissingYearOrMonthAndOfAMonthWithNoGoals()
        {
            SignIn("carlos.mendoza@tenant.example");
            Menu("Notificaciones");
            TapAlerts("icono_goleador", "Advertencia: Debes seleccionar un año");
            Screen.Run("pick año 6");
            TapAlerts("icono_goleador", "Advertencia: Debes seleccionar un mes");
            Screen.Run("pick mes Enero");
            TapAlerts("icono_masivo", "Advertencia: No existen registros para el mes y año seleccionados");
            Shows("== Lista de usuarios ==");
            Assert.Empty(StandIn.Server.StandInServer.Notifications);
        }

        [Fact]
        public void TheDirectoryIsReadAcrossItsPagesAndABadTokenGivesItsError()
        {
            SignIn("ana.gomez@tenant.example");
            var auth = DependencyService.Get<IAuthenticator>();
            // A Graph token fetched directly, reusing the session the sign-in left, lets
            // GetAllUsers be checked apart from the screen.
            var directory = auth.Authenticate(LoginViewModel.authority, LoginViewModel.graphResourceUri, LoginViewModel.clientId, LoginViewModel.returnUri).Result;
            var users = new GraphService().GetAllUsers(LoginViewModel.graphResourceUri, directory, "1.6").Result;

            // All seven directory users come back, which needs every page to be followed.
            Assert.Equal(7, users.Count);
            Assert.Equal("pedro.ruiz@gmail.com", users.Single(u => u.FullName == "Pedro Ruiz").Email);
            Assert.Equal("Role is undefined", users.Single(u => u.FullName == "Sofía Castro").JobTitle);
            Assert.DoesNotContain(Main.Users, u => u.FullName == "Sofía Castro");

            // The same directory again keeps the colleagues and their photos; an empty list is filled again.
            Shows("[imagen foto] | Carlos Mendoza");
            // Waits for the photo loads to finish, so the reload below does not race them.
            Screen.WaitSettled();
            FormsPlatform.Ui.Invoke(() => Main.LoadUsers(users, false));
            Assert.NotNull(Main.Users.Single(u => u.FullName == "Carlos Mendoza").ImageSource);
            // Only the signed-in user and a user that is left out of the list remain, so the list
            // becomes empty. The full list then gives 5: the 7 directory users minus those two.
            FormsPlatform.Ui.Invoke(() => Main.LoadUsers(users.Where(u => u.FullName == "Ana Gómez" || u.FullName == "Sofía Castro").ToList(), false));
            Assert.Empty(Main.Users);
            FormsPlatform.Ui.Invoke(() => Main.LoadUsers(users, false));
            Assert.Equal(5, Main.Users.Count);

            // A token for the API resource rather than Graph. GetAllUsers reports the refusal as
            // one entry with Error set, not as an exception.
            var api = auth.Authenticate(LoginViewModel.authority, "https://tenant.example/TodoListService", LoginViewModel.clientId, LoginViewModel.returnUri).Result;
            var refused = new GraphService().GetAllUsers(LoginViewModel.graphResourceUri, api, "1.6").Result;
            Assert.False(string.IsNullOrEmpty(refused.Single().Error));
        }

        [Fact]
        public void APhotoComesFromTheDirectoryOnceThenFromDisk()
        {
            SignIn("ana.gomez@tenant.example");
            // A directory photo first renders as "foto" and is saved under DataFolder as the
            // user's id plus ".jpg". A user with no photo falls back to ic_users.png.
            Shows("[imagen foto] | Carlos Mendoza");
            Shows("[imagen ic_users.png] | Luis Herrera");
            Assert.True(File.Exists(Path.Combine(DataFolder, Carlos + ".jpg")));

            // Typing in the search and clearing it while the photos load does not stop them.
            const string Maria = "7633BD38-E528-43C2-9809-B05C764C6EA0";
            Shows("[imagen foto] | María Torres");
            Screen.WaitSettled();
            // Restarting the photo loads and changing the filter twice mid-load must still end
            // with the photo read from its file.
            FormsPlatform.Ui.Invoke(() => { Main.LoadImages(); Main.UserFilter = "m"; Main.UserFilter = ""; });
            Shows("[imagen " + Maria + ".jpg] | María Torres");
            Assert.DoesNotContain(Screen.Alerts, alert => alert.StartsWith("Error: "));

            Menu("Cerrar sesión");
            SignIn("ana.gomez@tenant.example");
            // After signing out and in again, the photo is read from the file saved in the first
            // session.
            Shows("[imagen " + Carlos + ".jpg] | Carlos Mendoza");
        }
    }
}
