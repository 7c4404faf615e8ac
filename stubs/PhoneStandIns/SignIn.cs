// Stands in for the phone's sign-in web page (Azure AD's page in ADAL's web view): a small sign-in
// page on the text screen, and the HTTP client through which ADAL reaches the stand-in server.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.IdentityModel.Clients.ActiveDirectory.Extensibility;
using Xamarin.Forms;

namespace PhoneStandIns
{
    /// <summary>Asks for the account, sends it to the server's authorize page and returns its redirect.</summary>
    public sealed class SignInWebUi : ICustomWebUi
    {
        readonly Uri server;
        public SignInWebUi(Uri server) => this.server = server;

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri)
        {
            var done = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only an account name is asked for, and no password or other credential is
                // entered or checked, unlike Azure AD's sign-in page, which authenticates the user
                // before it redirects.
                var account = new Entry { Placeholder = "Cuenta" };
                var enter = new Button { Text = "Entrar" };
                var running = new ActivityIndicator();
                var page = new ContentPage { Title = "Iniciar sesión", Content = new StackLayout { Children = { account, enter, running } } };
                page.Disappearing += (s, e) => done.TrySetException(new AdalException(AdalError.AuthenticationCanceled, "Inicio de sesión cancelado"));
                enter.Clicked += async (s, e) =>
                {
                    running.IsRunning = true;
                    try
                    {
                        var uri = ServerHttpClientFactory.ToServer(server, authorizationUri) + "&login_hint=" + Uri.EscapeDataString(account.Text ?? "");
                        using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                        using (var response = await http.GetAsync(uri))
                        {
                            var location = response.Headers.Location
                                ?? throw new AdalException(AdalError.AuthenticationFailed, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
                            done.TrySetResult(location.IsAbsoluteUri ? location : new Uri(new Uri(uri), location));
                        }
                    }
                    catch (Exception x) { done.TrySetException(x); }
                    running.IsRunning = false;
                    await page.Navigation.PopModalAsync();
                };
                Application.Current.MainPage.Navigation.PushModalAsync(page);
            });
            return done.Task;
        }
    }

    /// <summary>ADAL's HTTP client: every request goes to the stand-in server, same path and query.</summary>
    public sealed class ServerHttpClientFactory : IHttpClientFactory
    {
        readonly Uri server;
        public ServerHttpClientFactory(Uri server) => this.server = server;
        public HttpClient GetHttpClient() => new HttpClient(new Reroute(server, new HttpClientHandler()));

        public static Uri ToServer(Uri server, Uri uri) =>
            new UriBuilder(uri) { Scheme = server.Scheme, Host = server.Host, Port = server.Port }.Uri;

        class Reroute : DelegatingHandler
        {
            readonly Uri server;
            public Reroute(Uri server, HttpMessageHandler inner) : base(inner) => this.server = server;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = ToServer(server, request.RequestUri);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
