using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// The health articles, narrowed by the filters chosen in the search popup; a tap opens one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesPage : ContentPage
    {
        public ArticlesPage()
        {
            InitializeComponent();
        }
    }
}
