using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlsaLix.Head;
using AlsaLix.ViewModels;
using Microsoft.AspNetCore.Builder;
using PhoneStandIns;
using StandIn.Server;
using Xunit;

namespace AlsaLix.Tests
{
    /// <summary>
    /// A fresh start for each test: its own data folder, the stand-in server on a free port, and
    /// the head's wiring, driven through the text screen.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Directory object ids of seeded users, compared against UserId values and notification
        /// recipients in the tests.
        /// </summary>
        protected const string Ana = "6AB393F2-ADE3-4B62-9C23-A87249BC5879";
        protected const string Carlos = "F7FFBA08-B8B3-4999-BB15-E425CB7BDF39";
        protected const string Luis = "F3BFF26D-0B09-437D-B9BB-CC474C9C0FDF";

        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "alsalix-" + Guid.NewGuid());
        protected readonly TextScreen Screen;
        protected readonly WebApplication server;

        protected AppTest(int tokenLifetime = 3600)
        {
            // Must be set before Phone.Start so the head's local files land in DataFolder, where
            // the photo tests look for them. Because the variable is process-wide, tests cannot
            // run in parallel, which RulesTests turns off for the assembly.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // Port 0 lets the OS choose a free port, which is read back and released so the server
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = StandInServer.Start(port, tokenLifetime);
            Screen = Phone.Start(new Uri("http://127.0.0.1:" + port));
        }

        protected static MainViewModel Main => MainViewModel.GetInstance();

        /// <summary>
        /// The default waits for the colleague list; a sign-in expected to fail passes the start
        /// page title instead.
        /// </summary>
        protected void SignIn(string account, string shows = "== Lista de usuarios ==")
        {
            Screen.Run("tap Iniciar sesión");
            Screen.Run("type Cuenta " + account);
            Screen.Run("tap Entrar");
            Shows(shows);
        }

        protected void Menu(string entry)
        {
            Screen.Run("menu");
            Screen.Run("tap " + entry);
        }

        /// <summary>Waits until the screen shows the text, and returns the screen.</summary>
        protected string Shows(string text)
        {
            var clock = Stopwatch.StartNew();
            string screen;
            // Render is called again on each pass, so the text may appear at any time within the
            // 20 s window.
            while (!(screen = Screen.Render()).Contains(text))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "Not shown: " + text + "\n" + screen);
                Thread.Sleep(100);
            }
            return screen;
        }

        /// <summary>Waits until an alert "title: message" has been shown.</summary>
        protected void Alerted(string alert)
        {
            var clock = Stopwatch.StartNew();
            // Alerts are matched whole, as "title: message", and past alerts count, so an alert
            // shown earlier in the test also satisfies this.
            while (!Screen.Alerts.Contains(alert))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "No alert: " + alert + "\n" + string.Join("\n", Screen.Alerts));
                Thread.Sleep(100);
            }
        }

        /// <summary>Taps and waits for the alert.</summary>
        protected void TapAlerts(string target, string alert)
        {
            Screen.Run("tap " + target);
            Alerted(alert);
        }

        /// <summary>
        /// Starts from the colleague list and ends once the form has sent the goal and the list is
        /// back.
        /// </summary>
        protected void GiveGoal(string colleague, string criterion, string reason)
        {
            Screen.Run("tap " + colleague);
            Screen.Run("pick criterio " + criterion);
            Screen.Run("type texto " + reason);
            Screen.Run("tap icono_anota");
            Shows("== Lista de usuarios ==");
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
