/*
 * Builds the daily blood glucose page by loading its XAML layout, then calling RegisterNames.
 */
using JalviVo.Models;
using JalviVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        public DailyBloodGlucosePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so elements declared in the XAML already exist by
            // then.
            RegisterNames();
        }
    }
}
