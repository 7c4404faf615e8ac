namespace AlsaLix.ViewModels
{
    /// <summary>
    /// The Locator resource of App.xaml: the pages bind to its Main.
    /// </summary>
    public class InstanceLocator
    {
        #region  Props

        public MainViewModel Main { get; set; }

        #endregion

        #region Builders

        public InstanceLocator()
        {
            // The last constructed MainViewModel is the one GetInstance returns.
            Main = new MainViewModel();
        }

        #endregion
    }
}
