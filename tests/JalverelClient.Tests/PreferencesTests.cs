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
            settings.setStartWithWindows(true);
            settings.setNotifications(true);
            settings.setMinimizeToTray(true);
            settings.setAnimationType(1);
            settings.setAutoCheckUpdates(true);
            settings.saveSettings();

            GeneralSettings restarted = new GeneralSettings();

            Assert.True(restarted.getStartWithWindows());
            Assert.True(restarted.getNotifications());
            Assert.True(restarted.getMinimizeToTray());
            Assert.Equal(1, restarted.getAnimationType());
            Assert.True(restarted.getAutoCheckUpdates());
        }

        [Fact]
        public void withoutFilesEveryPreferenceIsOff()
        {
            using RoamingFolder roaming = new RoamingFolder();

            GeneralSettings settings = new GeneralSettings();

            Assert.False(settings.getStartWithWindows());
            Assert.False(settings.getNotifications());
            Assert.False(settings.getMinimizeToTray());
            Assert.Equal(0, settings.getAnimationType());
            Assert.False(settings.getAutoCheckUpdates());
        }
    }
}
