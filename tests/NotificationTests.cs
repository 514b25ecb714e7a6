/*
 * Posts notifications through the local notification service and reads them back from the
 * NotificationManager. Each test checks the channel, texts, colour, icon and flags, and the
 * pending intent that a tap would fire. After each test, the SDK level goes back to S and all
 * notifications are cancelled, because both persist between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using iMobCore.Droid.DependencyServices;
using iMobServiceEasy.Droid;
using Xunit;

namespace iMobServiceEasy.Tests
{
    public class NotificationTests : IDisposable
    {
        readonly DS_LocalNotificationService service = new DS_LocalNotificationService();
        readonly NotificationManager device;

        public NotificationTests()
        {
            // Start gives the activity used as the context for the manager.
            device = NotificationManager.FromContext(Launcher.Program.Start());
        }

        public void Dispose()
        {
            // Without this, a test that lowers SdkInt would leave the tests after it on the old
            // API path.
            Build.VERSION.SdkInt = BuildVersionCodes.S;
            device.CancelAll();
        }

        /// <summary>
        /// Single fails when no notification, or more than one, has the id.
        /// </summary>
        Notification Posted(int id) => device.GetActiveNotifications().Single(n => n.Id == id).Notification;

        [Fact]
        public void Show_posts_on_the_channel_with_the_launch_intent_and_extras()
        {
            service.Show("Title", "Body", 7, new Dictionary<string, string> { { "key", "value" } });

            var notification = Posted(7);
            Assert.Equal(MainActivity.CHANNEL_ID, notification.ChannelId);
            Assert.Equal("Title", notification.Extras.GetString("android.title"));
            Assert.Equal("Body", notification.Extras.GetString("android.text"));
            Assert.Equal("Body", notification.Extras.GetString("android.bigText"));
            // The literal is above int.MaxValue, so it needs an unchecked cast to match the signed
            // ARGB int.
            Assert.Equal(unchecked((int)0xFFEC0941), notification.Color);
            Assert.Equal(Resource.Drawable.notification_icon_white, notification.Icon);
            // Equal, not a flag test, so AutoCancel must be the only flag set.
            Assert.Equal(NotificationFlags.AutoCancel, notification.Flags);
            var pending = notification.ContentIntent;
            // The request code is the notification id, so each notification has its own pending
            // intent.
            Assert.Equal(7, pending.RequestCode);
            Assert.Equal(PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent, pending.Flags);
            Assert.Equal(typeof(MainActivity).FullName, pending.Intent.Component.ClassName);
            Assert.Equal(ActivityFlags.NewTask | ActivityFlags.ClearTask, pending.Intent.Flags);
            Assert.Equal("value", pending.Intent.Extras.GetString("key"));
        }

        [Fact]
        public void Show_persistent_is_ongoing_and_not_auto_cancel()
        {
            service.Show("Title", "Body", 8, null, true);

            // The only flag is OngoingEvent: a persistent notification is not auto-cancelled.
            Assert.Equal(NotificationFlags.OngoingEvent, Posted(8).Flags);
        }

        [Fact]
        public void Show_below_api_21_needs_no_channel_and_uses_the_layout_and_red_icon()
        {
            device.DeleteNotificationChannel(MainActivity.CHANNEL_ID);
            // Below API 21, the title and text go into the custom layout, not into the extras.
            Build.VERSION.SdkInt = (BuildVersionCodes)20;

            service.Show("Title", "Body", 3);

            var notification = Posted(3);
            Assert.Null(notification.ChannelId);
            Assert.Equal(NotificationCompat.PriorityMax, notification.Priority);
            Assert.Equal(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights, notification.Defaults);
            Assert.Equal(Resource.Drawable.notification_icon_red, notification.Icon);
            // No Immutable flag is expected at this API level.
            Assert.Equal(PendingIntentFlags.UpdateCurrent, notification.ContentIntent.Flags);
            Assert.Null(notification.Extras.GetString("android.title"));
            Assert.Equal(Resource.Layout.custom_toast, notification.ContentView.LayoutId);
            Assert.Equal("Title", notification.ContentView.Texts[Resource.Id.title]);
            Assert.Equal("Body", notification.ContentView.Texts[Resource.Id.body]);
        }

        [Fact]
        public void Cancel_removes_that_one_and_CancelAll_removes_all()
        {
            foreach (var id in new[] { 1, 2, 3 })
                service.Show("Title", "Body", id);

            service.Cancel(2);
            // Sorted because the order of the active notifications is not what is tested.
            Assert.Equal(new[] { 1, 3 }, device.GetActiveNotifications().Select(n => n.Id).OrderBy(id => id));

            service.CancelAll();
            Assert.Empty(device.GetActiveNotifications());
        }

        [Fact]
        public void GetDictionary_gives_back_the_extras_of_the_activity_that_a_tap_starts()
        {
            var extras = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
            service.Show("Title", "Body", 5, extras);

            // Builds the activity that a tap would start, from the posted intent.
            var started = new MainActivity { Intent = Posted(5).ContentIntent.Intent };

            Assert.Equal(extras, service.GetDictionary(started));
            // Something that is not an activity, and an activity whose intent has no extras, both
            // give an empty dictionary.
            Assert.Empty(service.GetDictionary("not an activity"));
            Assert.Empty(service.GetDictionary(new MainActivity { Intent = new Intent() }));
        }
    }
}
