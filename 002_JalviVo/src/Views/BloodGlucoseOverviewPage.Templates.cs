/*
 * Backs the five list templates built in InitializeComponent: each DataTemplate wraps a loader
 * whose LoadDataTemplate runs whenever the list creates a row. InitializeComponent assigns
 * parentValues (template, resources and page) right after creating each DataTemplate, and that is
 * early enough because the loader is called only when content is created. Normal and High build a
 * new item-template object per row and pass it parentValues; HbA1c, None and Low call methods on
 * the page.
 */
using Syncfusion.ListView.XForms;

namespace JalviVo.Views
{
    /// <summary>
    /// Joins the row templates kept in the other parts of this page to the loaders that
    /// InitializeComponent hands to the list's template selector.
    /// </summary>
    public partial class BloodGlucoseOverviewPage
    {
        /// <summary>
        /// Assigned in InitializeComponent after the list is registered in the name scope under the
        /// same name.
        /// </summary>
        private SfListView SfListView;

        private sealed partial class NormalBloodGlucoseItemTemplate
        {
            /// <summary>
            /// Copied from the loader on each row, so every row object sees the same parent chain.
            /// </summary>
            internal object[] parentValues;
        }

        private sealed partial class HighBloodGlucoseItemTemplate
        {
            internal object[] parentValues;
        }

        private sealed class HbA1cTemplateLoader
        {
            internal BloodGlucoseOverviewPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.LoadBloodGlucoseItemTemplate();
        }

        private sealed class NoneTemplateLoader
        {
            internal BloodGlucoseOverviewPage root;
            internal object[] parentValues;

            /// <summary>
            /// Calls CreateContent on the page's template to produce the row view.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate().CreateContent();
        }

        private sealed class NormalTemplateLoader
        {
            internal BloodGlucoseOverviewPage root;
            internal object[] parentValues;

            /// <summary>
            /// A new template object per call, so rows share no view instances.
            /// </summary>
            internal object LoadDataTemplate() => new NormalBloodGlucoseItemTemplate { parentValues = parentValues }.LoadDataTemplate();
        }

        private sealed class HighTemplateLoader
        {
            internal BloodGlucoseOverviewPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => new HighBloodGlucoseItemTemplate { parentValues = parentValues }.LoadDataTemplate();
        }

        private sealed class LowTemplateLoader
        {
            internal BloodGlucoseOverviewPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.LoadLowBloodGlucoseItemTemplate();
        }
    }
}
