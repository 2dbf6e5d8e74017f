using JalviVo.Models;
using Xamarin.Forms;

namespace JalviVo.DataTemplateSelectors
{
    /// <summary>
    /// Picks a blood glucose row's template: None for an empty placeholder (Value -1), HbA1c for
    /// test state 801, otherwise Low, Normal or High by the reading's own before-meal range for
    /// test states 101, 301 and 501 and its after-meal range for the rest (the rule of
    /// BloodGlucoseChartPageViewModel).
    /// </summary>
    public class BloodGlucoseDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HbA1c { get; set; }
        public DataTemplate HighState { get; set; }
        public DataTemplate LowState { get; set; }
        public DataTemplate None { get; set; }
        public DataTemplate NormalState { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var bloodGlucose = item as BloodGlucose;
            if (bloodGlucose == null || bloodGlucose.Value == -1)
            {
                return None;
            }

            var code = bloodGlucose.TestState?.Code;
            if (code == "801")
            {
                return HbA1c;
            }

            var beforeMeal = code == "101" || code == "301" || code == "501";
            var minimum = beforeMeal ? bloodGlucose.MinimumBeforeMeal : bloodGlucose.MinimumAfterMeal;
            var maximum = beforeMeal ? bloodGlucose.MaximumBeforeMeal : bloodGlucose.MaximumAfterMeal;

            if (bloodGlucose.Value < minimum)
            {
                return LowState;
            }

            return bloodGlucose.Value > maximum ? HighState : NormalState;
        }
    }
}
