/*
 * Checks how XmlResourceManager reads the test's translation files and how TranslationManager
 * picks, switches and announces the language. The language tests change the thread's UI culture
 * and the shared manager.
 */
using System.Globalization;
using Ralbevel.Exceptions;
using Ralbevel.Localization;
using Xunit;

namespace Tests.SyreFen
{
    public class TranslationTests
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");
        private static readonly CultureInfo German = new CultureInfo("de-DE");

        public TranslationTests()
        {
            Program.EnsureEntryAssembly();
        }

        [Fact]
        public void TheTranslationFileGivesAttributesFirstElementTextsAndTheFirstOfRepeatedNames()
        {
            // The manager reads the "Tests" translation files for this assembly and builds
            // XmlResourceSet objects from them.
            var manager = new XmlResourceManager("Tests", typeof(TranslationTests).Assembly, typeof(XmlResourceSet));

            Assert.Equal("Plain text", manager.GetString("Plain", English));
            Assert.Equal("From the attribute", manager.GetString("WithAttribute", English));
            // Outer and Inner both give "Nested text", and Translation gives null.
            Assert.Equal("Nested text", manager.GetString("Outer", English));
            Assert.Equal("Nested text", manager.GetString("Inner", English));
            Assert.Equal("Einfacher Text", manager.GetString("Plain", German));
            Assert.Null(manager.GetString("Translation", English));
        }

        [Fact]
        public void ACultureWithoutATranslationFileIsAMissingComponent()
        {
            var manager = new XmlResourceManager("Tests", typeof(TranslationTests).Assembly, typeof(XmlResourceSet));

            // fr-FR has no translation file, and asking for it throws instead of falling back to
            // another language.
            Assert.Throws<MissingComponentException>(() => manager.GetString("Plain", new CultureInfo("fr-FR")));
        }

        [Fact]
        public void TheManagerStartsAtAProviderLanguageAndSwitchingRaisesLanguageChangedOnce()
        {
            // French is not among the provider's languages, so the manager is expected to start at
            // English, the first one.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            XmlTranslations.Use();
            int changes = 0;
            var data = new TranslationData("Plain");
            string announced = null;
            data.PropertyChanged += (s, e) => announced = e.PropertyName;
            TranslationManager.Instance.LanguageChanged += (s, e) => changes++;

            Assert.Equal(English, TranslationManager.Instance.CurrentLanguage);
            Assert.Equal(new[] { English, German }, TranslationManager.Instance.Languages);
            Assert.Equal("Plain text", TranslationManager.Instance.GetString("Plain"));

            TranslationManager.Instance.CurrentLanguage = German;
            // Setting the same language a second time raises nothing, so changes stays 1.
            TranslationManager.Instance.CurrentLanguage = German;

            Assert.Equal(1, changes);
            Assert.Equal("Value", announced);
            // Switching the language also sets the thread's UI culture, and TranslationData
            // announces its Value property.
            Assert.Equal(German, System.Threading.Thread.CurrentThread.CurrentUICulture);
            Assert.Equal("Einfacher Text", TranslationManager.Instance.GetString("Plain"));
            Assert.Equal("Einfacher Text", data.Value);
            // A key with no translation comes back wrapped in exclamation marks.
            Assert.Equal("!Missing!", TranslationManager.Instance.Translate("Missing"));
        }
    }
}
