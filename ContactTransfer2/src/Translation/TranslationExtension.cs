/*
 * Turns a XAML resource key into a localized string. The markup extension looks Text up in the
 * assembly's embedded resources for AppRes.Culture. A null Text yields an empty string, and a
 * missing entry yields the key itself.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ContactTransfer2.Translation
{
    [ContentProperty("Text")]
    public class TranslationExtension : IMarkupExtension
    {
        const string ResourceId = "ContactTransfer2.Translation.AppRes";
 
        /// <summary>
        /// Built on first lookup, then shared by every instance of the extension.
        /// </summary>
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslationExtension).GetTypeInfo().Assembly));
        public string Text { get; set; }
 
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
           
            var ci = AppRes.Culture;
             
            var translation = resmgr.Value.GetString(Text, ci);
             
            if (translation == null) {
                translation = Text; // returns the key, which is displayed to the user
            }
            return translation;
        }
    }
}
