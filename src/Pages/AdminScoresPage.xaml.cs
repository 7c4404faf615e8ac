/*
 * Builds the admin scores page from compiled XAML, with every picker unselected and the comments
 * box empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlsaLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminScoresPage : ContentPage
    {
        public AdminScoresPage()
        {
            // Must run first, because it creates the named controls that the following lines set.
            InitializeComponent();
            // A Picker index of -1 means no item is selected.
            pickerScorer.SelectedIndex = -1;
            pickerAssistant.SelectedIndex = -1;
            pickerCriteria.SelectedIndex = -1;
            entryComments.Text = string.Empty;
        }
    }
}
