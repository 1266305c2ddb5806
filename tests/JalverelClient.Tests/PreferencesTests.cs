using Xunit;

namespace Jalverel.Client_v1._0.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void everyPreferenceIsKeptAcrossStarts()
        {
            using RoamingFolder roaming = new RoamingFolder();
            GeneralSettings settings = new GeneralSettings();
            // Saved as off, so the files and not the defaults, which are on, give them back.
            settings.setStartWithWindows(false);
            settings.setNotifications(false);
            settings.setMinimizeToTray(true);
            settings.setAnimationType(1);
            settings.setAutoCheckUpdates(true);
            settings.saveSettings();

            GeneralSettings restarted = new GeneralSettings();

            Assert.False(restarted.getStartWithWindows());
            Assert.False(restarted.getNotifications());
            Assert.True(restarted.getMinimizeToTray());
            Assert.Equal(1, restarted.getAnimationType());
            Assert.True(restarted.getAutoCheckUpdates());
        }

        /// <summary>
        /// On a first run no file exists yet: start with Windows and notifications keep their
        /// defaults, which are on.
        /// </summary>
        [Fact]
        public void withoutFilesEveryPreferenceKeepsItsDefault()
        {
            using RoamingFolder roaming = new RoamingFolder();

            GeneralSettings settings = new GeneralSettings();

            Assert.True(settings.getStartWithWindows());
            Assert.True(settings.getNotifications());
            Assert.False(settings.getMinimizeToTray());
            Assert.Equal(0, settings.getAnimationType());
            Assert.False(settings.getAutoCheckUpdates());
        }
    }
}
