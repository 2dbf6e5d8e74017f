/*
 * Gives InitializeComponent the factory functions its DataTemplates call. Four row types come from
 * template classes loaded with this page as parent, while the none row and the left-swipe view
 * reuse templates from CreateBloodGlucoseItemTemplate and CreateDeleteTemplate. RegisterNames must
 * follow InitializeComponent, because it registers the fields that method sets.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    /// <summary>
    /// Joins the row templates kept in the other parts of this page to InitializeComponent, and
    /// registers the names the templates look up.
    /// </summary>
    public partial class DailyBloodGlucosePage
    {
        private sealed partial class HbA1cItemTemplate
        {
            /// <summary>
            /// The parent chain the loaded template sees; the factories below set it to just this
            /// page.
            /// </summary>
            internal object[] parentValues;
        }

        private sealed partial class NormalBloodGlucoseItemTemplate
        {
            internal object[] parentValues;
        }

        private sealed partial class HighBloodGlucoseItemTemplate
        {
            internal object[] parentValues;
        }

        private sealed partial class LowBloodGlucoseItemTemplate
        {
            internal object[] parentValues;
        }

        /// <summary>
        /// Each call makes a new template object, so each row the list builds gets its own content.
        /// </summary>
        private object CreateHbA1cTemplateContent() => new HbA1cItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private object CreateNoneTemplateContent() => CreateBloodGlucoseItemTemplate().CreateContent();

        private object CreateNormalTemplateContent() => new NormalBloodGlucoseItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private object CreateHighTemplateContent() => new HighBloodGlucoseItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private object CreateLowTemplateContent() => new LowBloodGlucoseItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private object CreateLeftSwipeTemplateContent() => CreateDeleteTemplate().CreateContent();

        private void RegisterNames()
        {
            INameScope nameScope = new NameScope();
            // The new scope replaces any scope the page had, so only these two names resolve
            // through it.
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("SfListView", SfListView);
            nameScope.RegisterName("TestDatePicker", TestDatePicker);
        }
    }
}
