/*
 * XAML markup extension that looks Text up as a key in the app's resource strings for the current
 * culture, falling back to the key itself and giving "" when Text is null.
 */
using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.i18n
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            // A new ResourceManager is created on each call.
            var resourceManager = new ResourceManager(typeof(Strings.Resources));
            var translatedText = resourceManager.GetString(Text, CultureInfo.CurrentCulture);

            if (translatedText == null)
                translatedText = Text;

            return translatedText;
        }
    }
}
