// Stands in for Xamarin.Forms.Platform.Android's renderers as far as the app's own renderer needs them: ExportRendererAttribute, ElementChangedEventArgs and WebViewRenderer, whose Android WebView loads the page its element shows.
using System;
using System.ComponentModel;
using AWebView = global::Android.Webkit.WebView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    // What the platform creates, with Forms' Registrar, for an element whose type has an exported renderer.
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class WebViewRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer, IWebViewDelegate
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }

        public WebView Element { get; private set; }
        public AWebView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null) oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (WebView)element;
            Control ??= new AWebView(Context);
            Element.PropertyChanged += OnElementPropertyChanged;
            Element.Source?.Load(this);
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Element.Source?.Load(this);
        }

        /// <summary>
        /// A null baseUrl is passed on unchanged, where Forms substitutes the app's asset folder;
        /// loads here also never raise the element's Navigating or Navigated events.
        /// </summary>
        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }
}
