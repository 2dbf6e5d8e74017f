// Stands in for Xamarin.Forms.Platform.Android's Platform: it follows the page the user sees, sends Appearing/Disappearing and gives effects their native views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Internals;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsPlatform
    {
        static readonly object s_lock = new object();
        static readonly HashSet<Page> s_hooked = new HashSet<Page>();
        static List<Page> s_chain = new List<Page>();
        static bool s_refreshing, s_dirty;

        public static Application Application { get; private set; }

        // The page the user sees (the innermost page of the top modal page or of MainPage).
        public static Page CurrentPage { get; private set; }

        // The visible pages from the root (MainPage or top modal page) down to CurrentPage.
        public static IReadOnlyList<Page> VisiblePages { get { lock (s_lock) return s_chain.ToList(); } }

        // Every page shown, in order.
        public static List<Page> History { get; } = new List<Page>();

        public static event Action<Page> PageShown;

        internal static void Attach(Application app)
        {
            if (Application == app) { Refresh(); return; }
            Detach();
            Application = app;
            app.PropertyChanged += OnPropertyChanged;
            app.ModalPushed += OnModal;
            app.ModalPopped += OnModal;
            Refresh();
        }

        internal static void Detach()
        {
            var app = Application;
            if (app == null) return;
            app.PropertyChanged -= OnPropertyChanged;
            app.ModalPushed -= OnModal;
            app.ModalPopped -= OnModal;
            Application = null;
            lock (s_lock)
            {
                foreach (var p in s_hooked) p.PropertyChanged -= OnPropertyChanged;
                s_hooked.Clear();
                foreach (var p in Enumerable.Reverse(s_chain)) p.SendDisappearing();
                s_chain = new List<Page>();
                CurrentPage = null;
            }
        }

        static void OnModal(object sender, EventArgs e) => Refresh();

        static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) || e.PropertyName == nameof(NavigationPage.CurrentPage) || e.PropertyName == nameof(FlyoutPage.Detail))
                Refresh();
        }

        // Works out the visible pages again; pages that left get Disappearing, pages that came get Appearing.
        // A change made from those callbacks is worked out after the current pass.
        public static void Refresh()
        {
            lock (s_lock)
            {
                if (s_refreshing) { s_dirty = true; return; }
                s_refreshing = true;
                try
                {
                    do { s_dirty = false; RefreshOnce(); } while (s_dirty);
                }
                finally { s_refreshing = false; }
            }
        }

        static void RefreshOnce()
        {
            var app = Application;
            if (app == null) return;
            var chain = new List<Page>();
            for (var p = TopPage(app); p != null; p = Inner(p))
                chain.Add(p);

            var old = s_chain;
            var leaf = chain.LastOrDefault();
            var shown = leaf != CurrentPage ? leaf : null;
            s_chain = chain;
            CurrentPage = leaf;
            if (shown != null) History.Add(shown);

            int same = 0;
            while (same < chain.Count && same < old.Count && chain[same] == old[same]) same++;
            for (int i = old.Count - 1; i >= same; i--)
                if (!chain.Contains(old[i])) old[i].SendDisappearing();
            foreach (var p in chain)
                if (s_hooked.Add(p)) p.PropertyChanged += OnPropertyChanged;
            for (int i = same; i < chain.Count; i++) chain[i].SendAppearing();

            if (shown != null) PageShown?.Invoke(shown);
            foreach (var p in chain) Render(p);
        }

        // The page shown on top: the last modal page, else MainPage.
        internal static Page TopPage(Application app)
        {
            var modal = app?.MainPage?.Navigation.ModalStack;
            return modal?.Count > 0 ? modal.Last() : app?.MainPage;
        }

        static Page Inner(Page p) => p switch
        {
            FlyoutPage f => f.Detail,
            IPageContainer<Page> c => c.CurrentPage,
            _ => null,
        };

        // What a renderer does for the page: enables it (pending alerts go out) and gives its elements native views and their exported renderers.
        static void Render(Page page)
        {
            if (!page.IsPlatformEnabled)
            {
                page.DescendantAdded += (s, e) => GiveNativeView(e.Element);
                page.IsPlatformEnabled = true;
            }
            GiveNativeViews(page);
        }

        static void GiveNativeViews(Element element)
        {
            GiveNativeView(element);
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (!(child is Page)) GiveNativeViews(child);
        }

        static void GiveNativeView(Element element)
        {
            var controller = (IElementController)element;
            if (!(element is VisualElement visual) || controller.EffectControlProvider != null) return;
            controller.EffectControlProvider = new NativeViews();
            Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, Forms.Context)?.SetElement(visual);
        }

        sealed class NativeViews : IEffectControlProvider
        {
            readonly AViewGroup _container = new AViewGroup();
            readonly AView _control = new AView();

            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect<AViewGroup, AView> platformEffect)
                {
                    platformEffect.SetContainer(_container);
                    platformEffect.SetControl(_control);
                }
            }
        }

        internal static void Reset()
        {
            Detach();
            lock (s_lock) History.Clear();
            Application.ClearCurrent();
        }
    }
}
