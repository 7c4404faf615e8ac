/*
 * Describes one master-page menu entry built by MainViewModel.LoadMenu, with its icon, title and
 * colour for display. Its command navigates to PageName through the entry's own NavigationService.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Services;
using System;
using System.Windows.Input;

namespace AlsaLix.ViewModels
{
    public class MenuItemViewModel
    {
        #region Attributes

        private NavigationService navigationService;
       
        #endregion

        #region  Props

        public string Icon { get; set; }

        public string Title { get; set; }

        public string FontColor { get; set; }

        public string PageName { get; set; }

        #endregion

        #region Builders

        public MenuItemViewModel()
        {
            navigationService = new NavigationService();
        }

        #endregion

        #region Commands

        //Comando que nos lleva a la página indicada
        public ICommand NavigateCommand
        {
            get
            {
                // Each read returns a new command, and PageName is read only when it runs, so a
                // later change to PageName is honoured.
                return new RelayCommand(async () =>
                {
                    await navigationService.Navigate(PageName);
                });
            }
        }
        #endregion


    }
}
