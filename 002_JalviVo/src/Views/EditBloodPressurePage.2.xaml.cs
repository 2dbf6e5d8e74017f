using JalviVo.Converters;
using Prism.Mvvm;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class EditBloodPressurePage : ContentPage
    {
    }
}
