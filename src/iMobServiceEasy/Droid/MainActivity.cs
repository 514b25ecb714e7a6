using Android.App;
using Android.OS;
using iMobCore.Droid;

namespace iMobServiceEasy.Droid
{
    [Activity(MainLauncher = true)]
    public class MainActivity : Activity
    {
        public const string CHANNEL_ID = "iMobServiceEasy";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Icônes des notifications locales
            iMobCoreDroid.NotificationIconWhite = Resource.Drawable.notification_icon_white;
            iMobCoreDroid.NotificationIconRed = Resource.Drawable.notification_icon_red;

            CreateNotificationChannel();
        }

        /// <summary>
        /// From Android O a notification is only shown on a channel the app has created.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var channel = new NotificationChannel(CHANNEL_ID, "iMobServiceEasy", NotificationImportance.Default);
            NotificationManager.FromContext(this).CreateNotificationChannel(channel);
        }
    }
}
