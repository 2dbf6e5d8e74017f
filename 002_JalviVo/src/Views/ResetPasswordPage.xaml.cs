/*
 * Code-behind that builds this page's UI from its compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage
    {
        public ResetPasswordPage()
        {
            InitializeComponent();
        }
    }
}
