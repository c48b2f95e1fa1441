/*
 * Checks how VideoSitesWatcher maps portal names to its search_ and load_ switches. Switches not
 * set in a test keep their default values.
 */
using MovieSaver4;
using Xunit;

namespace Tests.MovieSaver4
{
    public class VideoSitesWatcherTests
    {
        [Fact]
        public void TheFirstKeywordInTheListDecidesWhichPortalsSwitchIsRead()
        {
            var watcher = new VideoSitesWatcher { search_YouTube = false, load_BlipTV = false };

            // The name contains both blip.tv and YouTube. The answers follow the blip.tv switches:
            // search is left on and load is off, so YouTube's switch is not read.
            Assert.True(watcher.IsPortalSearchable("blip.tv mirror of YouTube"));
            Assert.False(watcher.IsPortalDownloadable("blip.tv mirror of YouTube"));
            Assert.False(watcher.IsPortalSearchable("www.YouTube.com"));
            Assert.True(watcher.IsPortalDownloadable("www.YouTube.com"));
        }

        [Fact]
        public void ASwitchedOffPortalIsOffUnderEachOfItsNames()
        {
            var watcher = new VideoSitesWatcher { load_iFilm = false, search_MT = false };

            // iFilm and spike.com both read load_iFilm, and ZDF Mediathek reads search_MT. Each
            // portal's other switch stays on.
            Assert.False(watcher.IsPortalDownloadable("iFilm"));
            Assert.False(watcher.IsPortalDownloadable("spike.com"));
            Assert.True(watcher.IsPortalSearchable("spike.com"));
            Assert.False(watcher.IsPortalSearchable("ZDF Mediathek"));
            Assert.True(watcher.IsPortalDownloadable("ZDF Mediathek"));
        }

        [Fact]
        public void AnUnknownPortalIsNeitherSearchableNorDownloadable()
        {
            var watcher = new VideoSitesWatcher();

            // An unrecognised name or an empty string gives false from both methods.
            Assert.False(watcher.IsPortalSearchable("example.org"));
            Assert.False(watcher.IsPortalDownloadable(""));
        }
    }
}
