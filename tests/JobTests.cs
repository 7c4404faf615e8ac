using System;
using System.IO;
using System.Linq;
using AlsaLix.Classes;
using AlsaLix.Services;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using PhoneStandIns;
using StandInServer = StandIn.Server.StandInServer;
using Xunit;

namespace AlsaLix.Tests
{
    /// <summary>
    /// One test for each job of the app, run as a user runs it.
    /// </summary>
    public class JobTests : AppTest
    {
        [Fact]
        public void SignInRegistersANewColleagueAsGuestAndOpensTheMaster()
        {
            SignIn("luis.herrera@tenant.example");
            Screen.Run("menu");
            // The trailing newline matches the menu's header line with the user's name, which is
            // followed by the goal count.
            var screen = Shows("Luis Herrera\n");
            Assert.Contains("Goles: 0", screen);

            // Sign-in stores the user with the directory object id, keeps the access token as
            // Main.Token, and registers the user on the API with guest_account.
            var stored = new DataService().GetUser();
            Assert.Equal(Luis, stored.UserId);
            Assert.Equal("guest_account", stored.RolType);
            Assert.Equal(Main.Token, new DataService().GetToken().AccessToken);
            var registered = new ApiService().Get<UserRequest>("Users", Main.Token, Luis).Result;
            Assert.Equal("guest_account", registered.RolType);
        }

        [Fact]
        public void ColleaguesAreSortedAndTheSearchNarrowsThem()
        {
            SignIn("ana.gomez@tenant.example");
            string[] all = { "Carlos Mendoza", "Jorge Ramírez", "Luis Herrera", "María Torres", "Pedro Ruiz" };
            var screen = Shows("Pedro Ruiz");
            // OrderBy on each name's position gives back the same array only when the names appear
            // in alphabetical order. The signed-in user and one user that is left out must not
            // appear.
            Assert.Equal(all, all.OrderBy(name => screen.IndexOf(name)));
            Assert.DoesNotContain("Ana Gómez", screen);
            Assert.DoesNotContain("Sofía Castro", screen);

            // "mar" matches María Torres despite the case difference, and Carlos Mendoza drops
            // out. An empty quoted string then brings all five back.
            Screen.Run("type Buscar mar");
            screen = Shows("María Torres");
            Assert.DoesNotContain("Carlos Mendoza", screen);

            Screen.Run("type Buscar \"\"");
            screen = Shows("Carlos Mendoza");
            Assert.All(all, name => Assert.Contains(name, screen));
        }

        [Fact]
        public void GivingAGoalStoresItAndGoesBackToTheList()
        {
            SignIn("ana.gomez@tenant.example");
            Screen.Run("tap Luis Herrera");
            Shows("== Calificación ==");
            // Tapping the bar leaves the form without sending and returns to the list.
            Screen.Run("tap (barra)");
            Shows("== Lista de usuarios ==");

            GiveGoal("Luis Herrera", "Innovación", "Automatizó las pruebas");

            // Single asserts this is Luis's only goal. Assistant holds the giver's display name,
            // and Comment holds the reason typed.
            var goal = new ApiService().GetLastScores<LastScores>("Scores", "GetLastScores", Luis, Main.Token).Result.Single();
            Assert.Equal("Ana Gómez", goal.Assistant);
            Assert.Equal("Automatizó las pruebas", goal.Comment);
        }

        [Fact]
        public void ScorersOfTheMonthAreListed()
        {
            SignIn("ana.gomez@tenant.example");
            Menu("Goleadores");
            Shows("No existen registros para mostrar");

            // Goes back to the list, since GiveGoal starts by tapping a colleague there.
            Screen.Run("back");
            GiveGoal("Luis Herrera", "Compromiso", "Cerró el incidente");
            Menu("Goleadores");
            var screen = Shows("Luis Herrera");
            Assert.DoesNotContain("No existen registros", screen);
        }

        [Fact]
        public void MyLastGoalsAreListedNewestFirst()
        {
            SignIn("ana.gomez@tenant.example");
            Menu("Mis últimos goles");
            var screen = Shows("Sacó adelante la entrega de marzo.");
            // The later comment sits above the earlier one. Dates render as day/month/year.
            Assert.True(screen.IndexOf("Propuso el nuevo flujo de pagos.") < screen.IndexOf("Sacó adelante la entrega de marzo."), screen);
            Assert.Contains("María Torres", screen);
            Assert.Contains("15/03/2022", screen);
        }

        [Fact]
        public void ManagerRecordsAGoalBetweenTwoColleagues()
        {
            SignIn("carlos.mendoza@tenant.example");
            Menu("Goles dirigidos");
            Screen.Run("pick anotador \"Luis Herrera\"");
            Screen.Run("pick asistente \"Jorge Ramírez\"");
            Screen.Run("pick criterio Compromiso");
            Screen.Run("type texto Cubrió el turno");
            Screen.Run("tap icono_anota");
            Shows("== Lista de usuarios ==");

            var goal = new ApiService().GetLastScores<LastScores>("Scores", "GetLastScores", Luis, Main.Token).Result.Single();
            Assert.Equal("Jorge Ramírez", goal.Assistant);
            Assert.Equal("Cubrió el turno", goal.Comment);
        }

        [Fact]
        public void ManagerSendsTheTopScorerNotificationsToTheScorerOrToAll()
        {
            SignIn("carlos.mendoza@tenant.example");
            Menu("Notificaciones");
            Screen.Run("pick año 6");  // 2022
            Screen.Run("pick mes Marzo");
            Screen.Run("tap icono_goleador");
            Shows("== Lista de usuarios ==");
            // The top-scorer button sends to the month's top scorer only.
            Assert.Equal(new[] { Ana }, StandInServer.Notifications.Select(n => n.UserId));

            Menu("Notificaciones");
            Screen.Run("pick año 6");  // 2022
            Screen.Run("pick mes Marzo");
            Screen.Run("tap icono_masivo");
            Shows("== Lista de usuarios ==");
            // Notifications accumulate across sends, so only the mass kind is kept. Sorting the
            // ids gives Ana then Carlos, because "6" sorts before "F".
            var all = StandInServer.Notifications.Where(n => n.Kind == "NHAUSM").Select(n => n.UserId).OrderBy(id => id);
            Assert.Equal(new[] { Ana, Carlos }, all);
        }

        [Fact]
        public void MenuFollowsTheRoleAndEachEntryOpensItsPage()
        {
            SignIn("ana.gomez@tenant.example");
            Screen.Run("menu");
            // A guest sees 4 icon entries and the manager 6, which adds directed goals and
            // notifications.
            Assert.Equal(4, Shows("Cerrar sesión").Split('\n').Count(line => line.Contains("[imagen icono_")));
            Screen.Run("menu");
            foreach (var (entry, title) in new[] { ("Goleadores", "Goleadores mes"), ("Mis últimos goles", "Ultimos goles"), ("Anota un Gol", "Lista de usuarios") })
            {
                Menu(entry);
                Shows("== " + title + " ==");
            }

            Menu("Cerrar sesión");
            SignIn("carlos.mendoza@tenant.example");
            Screen.Run("menu");
            Assert.Equal(6, Shows("Cerrar sesión").Split('\n').Count(line => line.Contains("[imagen icono_")));
            Screen.Run("menu");
            Menu("Goles dirigidos");
            Shows("== Goles dirigidos ==");
            Menu("Notificaciones");
            Shows("== Notificaciones ==");
        }

        [Fact]
        public void SignOutClearsTheTokensAndTheNextSignInAsksForTheAccount()
        {
            SignIn("ana.gomez@tenant.example");
            Menu("Cerrar sesión");
            Shows("== AlsaLix ==");
            // Signing out empties the shared token cache.
            Assert.Equal(0, TokenCache.DefaultShared.Count);

            SignIn("carlos.mendoza@tenant.example");
            // Carlos's list shows Ana but not himself, so the previous user's data is gone.
            Assert.DoesNotContain("Carlos Mendoza", Shows("Ana Gómez"));
            FormsPlatform.Ui.Invoke(() => Main.SingOutCommand.Execute(null));
            Shows("== AlsaLix ==");
            Assert.Equal(0, TokenCache.DefaultShared.Count);
            // With the cache empty, the next sign-in asks for the account again instead of reusing
            // a session.
            Screen.Run("tap Iniciar sesión");
            Shows("== Iniciar sesión ==");
        }

        [Fact]
        public void SignInRegistersTheDeviceForPush()
        {
            var output = new StringWriter();
            // Console-style output of the head is captured here, so the push registration line can
            // be found.
            FormsPlatform.Out = output;
            SignIn("ana.gomez@tenant.example");
            Assert.Contains("[Push]", output.ToString());
        }
    }

    public class SessionExpiryTests : AppTest
    {
        /// <summary>
        /// Access tokens last three seconds, and the local expiry follows expires_on.
        /// </summary>
        public SessionExpiryTests() : base(tokenLifetime: 3)
        {
        }

        [Fact]
        public void AnExpiredSessionIsSignedOut()
        {
            SignIn("ana.gomez@tenant.example");
            // Sleeps half a second past expiry. The next page load then alerts and returns to the
            // start page.
            System.Threading.Thread.Sleep(3500);
            Menu("Goleadores");
            Alerted("Token: Su sesión ha expirado");
            Shows("== AlsaLix ==");
        }
    }
}
