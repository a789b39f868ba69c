/*
 * Resolves a XAML localisation key to display text. ProvideValue looks up the Text key in this
 * assembly's AppResources resource set, using the culture picked at construction, and returns the
 * key itself when there is no entry.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using Toolbox.Portable.Infrastructure;
using Toolbox.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private static readonly string ResourceId =
            typeof(global::TelriTix.Mobile.Forms.Resources.AppResources).FullName;

        public string Text { get; set; }
        private readonly CultureInfo _ci = CultureInfo.CurrentCulture;

        public TranslateExtension()
        {
            // On iOS and Android the culture comes from the platform localize service; on other
            // platforms the field keeps the thread culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                _ci = ServiceContainer.Resolve<ILocalizeService>().GetCurrentCultureInfo();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            return resmgr.GetString(Text, _ci) ?? Text;
        }
    }
}
