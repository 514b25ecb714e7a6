/*
 * Checks that starting the launcher registers the notification channel and sets both notification
 * icon ids.
 */
using Android.App;
using iMobCore.Droid;
using iMobServiceEasy.Droid;
using Xunit;

namespace iMobServiceEasy.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void Start_creates_the_channel_and_sets_the_notification_icons()
        {
            // The channel is deleted and the icon ids are set to 0 first. The assertions can then
            // pass only if Start sets them again.
            var device = NotificationManager.FromContext(null);
            device.DeleteNotificationChannel(MainActivity.CHANNEL_ID);
            iMobCoreDroid.NotificationIconWhite = iMobCoreDroid.NotificationIconRed = 0;

            var activity = Launcher.Program.Start();

            Assert.Equal(typeof(MainActivity).FullName, activity.Intent.Component.ClassName);
            Assert.Equal(MainActivity.CHANNEL_ID, device.GetNotificationChannel(MainActivity.CHANNEL_ID).Id);
            Assert.Equal(Resource.Drawable.notification_icon_white, iMobCoreDroid.NotificationIconWhite);
            Assert.Equal(Resource.Drawable.notification_icon_red, iMobCoreDroid.NotificationIconRed);
        }
    }
}
