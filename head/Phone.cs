using System;
using AlsaLix.Interfaces;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using PhoneStandIns;
using Xamarin.Forms;

namespace AlsaLix.Head
{
    /// <summary>What the Android head does at start, on the stand-in phone.</summary>
    public static class Phone
    {
        /// <summary>Starts the app against the server (base URL); may be called again in one process.</summary>
        public static TextScreen Start(Uri server)
        {
            FormsPlatform.Init();
            var http = new ServerHttpClientFactory(server);
            DependencyService.RegisterSingleton<IAuthenticator>(new Authenticator(http, new SignInWebUi(server)));
            DependencyService.RegisterSingleton<IFileUtility>(new FileUtility());
            DependencyService.RegisterSingleton<IRegisterDevice>(new RegisterDevice());
            DependencyService.RegisterSingleton<IVersionValidated>(new VersionValidated());
            TokenCache.DefaultShared.Clear();

            var baseUrl = server.GetLeftPart(UriPartial.Authority);
            LoginViewModel.graphResourceUri = baseUrl;
            MainViewModel.graphResourceUri = baseUrl;
            ApiService.urlBase = baseUrl + "/";

            FormsPlatform.Ui.Invoke(() => Application.Current = new App());
            return new TextScreen();
        }
    }
}
