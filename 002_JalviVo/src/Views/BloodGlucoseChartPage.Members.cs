using System.IO;
using JalviVo.ViewModels;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The constructor and the controls that InitializeComponent builds, and the hand-over of the
    /// visible chart's image to the view model for sharing.
    /// </summary>
    public partial class BloodGlucoseChartPage
    {
        private SfTabView tabView;
        private SfChart averageChart;
        private SfChart stateChart;

        public BloodGlucoseChartPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is BloodGlucoseChartPageViewModel viewModel)
            {
                viewModel.GetCurrentlyVisibleChartStream = GetChartStream;
            }
        }

        private Stream GetChartStream()
        {
            return (tabView.SelectedIndex == 0 ? averageChart : stateChart).GetStream();
        }
    }
}
