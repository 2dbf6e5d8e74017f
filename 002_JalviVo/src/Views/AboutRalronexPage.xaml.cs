using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// What the app is for; reached from the menu and the about overview.
    /// </summary>
    public partial class AboutRalronexPage : ContentPage
    {
        public AboutRalronexPage()
        {
            InitializeComponent();
        }
    }
}
