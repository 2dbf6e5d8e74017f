// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: it loads the Forms application, runs its lifecycle and shows its pages.
using System.Linq;
using System.Reflection;
using AToolbar = global::Android.Support.V7.Widget.Toolbar;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        Application _application;
        bool _appStarted;

        public static int ToolbarResource { get; set; }

        // The app bar; its menu holds the visible pages' toolbar items.
        public AToolbar Toolbar { get; } = new AToolbar();

        protected void LoadApplication(Application application)
        {
            _application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            Dialogs.Subscribe();
            FormsPlatform.PageShown -= OnPageShown;
            FormsPlatform.PageShown += OnPageShown;
            RegisterToolbar();
            FormsPlatform.Attach(application);
            OnPageShown(FormsPlatform.CurrentPage);
            if (IsStarted) StartApplication();
        }

        void StartApplication()
        {
            if (_appStarted) { _application.SendResume(); return; }
            _appStarted = true;
            _application.SendStart();
        }

        // The toolbar layout's view: the app's Resource.Id.toolbar (any case), as the layout would declare it.
        void RegisterToolbar()
        {
            // Only whether ToolbarResource is set matters here; no layout is inflated as on
            // Android, and the toolbar view is only registered under the app's toolbar id.
            if (ToolbarResource == 0) return;
            var id = GetType().Assembly.GetTypes().Where(t => t.Name == "Id" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f.Name.ToLowerInvariant() == "toolbar");
            if (id != null) Views[(int)id.GetValue(null)] = Toolbar;
        }

        void OnPageShown(Page page)
        {
            if (FormsPlatform.Application != _application) return;
            Toolbar.Menu.Clear();
            foreach (var item in FormsPlatform.VisiblePages.SelectMany(p => p.ToolbarItems))
                Toolbar.Menu.Add(item.Text);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null) StartApplication();
        }

        // Back in front (e.g. the activity above finished): its application is the one shown again.
        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && FormsPlatform.Application != _application)
            {
                Xamarin.Forms.Application.SetCurrentApplication(_application);
                FormsPlatform.Attach(_application);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            FormsPlatform.PageShown -= OnPageShown;
            if (_application != null && FormsPlatform.Application == _application) FormsPlatform.Detach();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            var top = FormsPlatform.TopPage(_application);
            if (top?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }
}
