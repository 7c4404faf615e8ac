/*
 * Shows an alert on the current main page with one "Aceptar" button and completes once it is
 * dismissed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace AlsaLix.Services
{
    public class DialogService
    {
        public async Task ShowMessage(string title, string message)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, "Aceptar");
        }
    }
}
