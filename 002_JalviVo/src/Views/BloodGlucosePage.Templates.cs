using JalviVo.DataTemplateSelectors;
using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// Fills the selector's row templates from the other parts of this page; the XAML itself holds
    /// only the high-state row.
    /// </summary>
    public partial class BloodGlucosePage
    {
        private sealed partial class BloodGlucoseItemTemplate
        {
            internal object[] parentValues;
        }

        private void ApplyItemTemplates()
        {
            var selector = (BloodGlucoseDataTemplateSelector)Resources["bloodGlucoseDataTemplateSelectorResource"];
            selector.HbA1c = new DataTemplate(LoadBloodGlucoseItemTemplate);
            selector.None = CreateBloodGlucoseItemTemplate();
            selector.NormalState = new DataTemplate(() => new BloodGlucoseItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            selector.LowState = CreateLowBloodGlucoseItemTemplate();
        }
    }
}
