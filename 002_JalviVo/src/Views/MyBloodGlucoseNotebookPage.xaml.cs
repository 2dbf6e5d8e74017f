/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class MyBloodGlucoseNotebookPage : ContentPage
    {
        public MyBloodGlucoseNotebookPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
