using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// One health article, its HTML shown in a web view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowArticlePage : ContentPage
    {
        public ShowArticlePage()
        {
            InitializeComponent();
        }
    }
}
