/*
 * Xamarin.Forms page whose constructor only loads its XAML-defined layout.
 */
using JalviVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class VerificationCodePage : ContentPage
    {
        public VerificationCodePage()
        {
            // Builds the XAML elements; named ones stay null until this runs.
            InitializeComponent();
        }
    }
}
