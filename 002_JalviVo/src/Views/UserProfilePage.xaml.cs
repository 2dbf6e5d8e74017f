using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The user's name and health profile, editable.
    /// </summary>
    public partial class UserProfilePage : ContentPage
    {
        public UserProfilePage()
        {
            InitializeComponent();
        }
    }
}
