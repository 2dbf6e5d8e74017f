using System.CodeDom.Compiler;
using Xamarin.Forms;

namespace JalviVo.Views
{
	public partial class DailyBloodGlucosePage : ContentPage
	{
		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		DatePicker TestDatePicker;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		global::Syncfusion.ListView.XForms.SfListView SfListView;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DailyBloodGlucosePage));
            TestDatePicker = this.FindByName<global::Xamarin.Forms.DatePicker>("TestDatePicker");
            SfListView = this.FindByName<global::Syncfusion.ListView.XForms.SfListView>("SfListView");
        }
    }
}
