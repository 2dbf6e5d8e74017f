/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReminderPage : ContentPage
    {
        public EditReminderPage()
        {
            InitializeComponent();
        }
    }
}
