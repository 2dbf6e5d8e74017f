/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using JalviVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllChartsOverviewPage : ContentPage
    {
        public AllChartsOverviewPage()
        {
            // Builds the XAML-defined content; named elements are unavailable until this runs.
            InitializeComponent();
        }
    }
}
