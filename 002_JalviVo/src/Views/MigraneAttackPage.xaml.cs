using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The list of the user's migraine attacks; the view model is autowired by Prism.
    /// </summary>
    public partial class MigraneAttackPage : ContentPage
    {
        public MigraneAttackPage()
        {
            InitializeComponent();
        }
    }
}
