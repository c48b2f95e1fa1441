/*
 * Checks that FlashVideo.Status is the text for its StatusEnum in the manager's current language.
 * It also checks that Status is announced when the state or the language changes.
 */
using System.Collections.Generic;
using System.Globalization;
using DownloadData;
using Ralbevel.Localization;
using Xunit;

namespace Tests.MovieSaver4
{
    public class FlashVideoTests
    {
        public FlashVideoTests()
        {
            // The translation manager is shared, so each test installs the XML provider and resets
            // the language to English before it runs.
            XmlTranslations.Use();
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");
        }

        /// <summary>
        /// Several states share one text: both error states give "Error", DOWNLOADED gives
        /// "Finished", and PENDING gives "Canceled".
        /// </summary>
        [Theory]
        [InlineData(ResultStatus.DOWNLOADING, "Downloading")]
        [InlineData(ResultStatus.CONVERTING, "Converting")]
        [InlineData(ResultStatus.FINISHED, "Finished")]
        [InlineData(ResultStatus.DOWNLOADERROR, "Error")]
        [InlineData(ResultStatus.CONVERSIONERROR, "Error")]
        [InlineData(ResultStatus.DOWNLOADED, "Finished")]
        [InlineData(ResultStatus.DOWNLOADCANCELED, "Canceled")]
        [InlineData(ResultStatus.CONVERSIONCANCELED, "Canceled")]
        [InlineData(ResultStatus.PENDING, "Canceled")]
        public void TheStatusIsTheTranslatedTextOfItsState(ResultStatus state, string expected)
        {
            var video = new FlashVideo { StatusEnum = state };

            Assert.Equal(expected, video.Status);
        }

        [Fact]
        public void AStateOrLanguageChangeAnnouncesTheStatusInTheNewLanguage()
        {
            var video = new FlashVideo();
            var announced = new List<string>();
            video.PropertyChanged += (s, e) => announced.Add(e.PropertyName);

            video.StatusEnum = ResultStatus.DOWNLOADING;
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("de-DE");

            // One "Status" event comes from the state change and one from the language change;
            // afterwards Status reads in German.
            Assert.Equal(new[] { "Status", "Status" }, announced);
            Assert.Equal("Wird geladen", video.Status);
        }
    }
}
