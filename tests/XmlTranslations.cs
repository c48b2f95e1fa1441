using System.Collections.Generic;
using System.Globalization;
using Ralbevel.Localization;

namespace Tests
{
    /// <summary>
    /// The program's XMLTranslationProvider less its language scan, which needs WPF: it reads the
    /// test's files in translation/ through XmlResourceManager and has en-US and de-DE.
    /// </summary>
    public sealed class XmlTranslations : ITranslationProvider
    {
        private readonly XmlResourceManager manager = new XmlResourceManager("Tests", typeof(XmlTranslations).Assembly, typeof(XmlResourceSet));

        public object Translate(string key)
        {
            return manager.GetString(key);
        }

        public IList<CultureInfo> Languages { get; } = new[] { new CultureInfo("en-US"), new CultureInfo("de-DE") };

        /// <summary>
        /// Hands a new provider to the manager, on the test's thread.
        /// </summary>
        public static void Use()
        {
            Program.EnsureEntryAssembly();
            TranslationManager.Instance.TranslationProvider = new XmlTranslations();
        }
    }
}
