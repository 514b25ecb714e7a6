/*
 * Android local notifications. Show builds and posts a notification that relaunches the app's
 * launch activity with the given key/value extras when tapped. Cancel and CancelAll remove posted
 * notifications, and GetDictionary reads string extras back from an activity's intent, the
 * receiving side of Show. The builder setup branches on API level. Oreo and later use a channel
 * id, while older versions set priority and default sound, vibration and lights. Nougat and later
 * use big-text style and a color, while older versions use a custom RemoteViews layout.
 */
using System.Collections.Generic;
using Android.App;
using AndroidX.Core.App;
using Android.OS;
using iMobCore.DependencyServices;
using Android.Graphics;
using Android.Widget;
using Android.Content;

namespace iMobCore.Droid.DependencyServices
{
    public class DS_LocalNotificationService : IDS_LocalNotificationService
    {
        public void Show(string title, string body, int notificationId, Dictionary<string, string> dico = null, bool persistentNotificationOnAndroid = false)
        {

            //Creation d'une notification
            NotificationCompat.Builder builder;
            // From API 26, the notification is posted to MainActivity.CHANNEL_ID, and that channel
            // must already exist for it to appear. Priority and defaults are set only on older
            // versions, which have no channels.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder = new NotificationCompat.Builder(Application.Context, iMobServiceEasy.Droid.MainActivity.CHANNEL_ID);
            }
            else
            {
                builder = new NotificationCompat.Builder(Application.Context);
                builder.SetPriority(NotificationCompat.PriorityMax);

                builder.SetDefaults((int)NotificationDefaults.Sound |
                    (int)NotificationDefaults.Vibrate |
                    (int)NotificationDefaults.Lights);
            }

            // Persistent notifications are ongoing and stay after a tap. All others are dismissed
            // when tapped.
            if (!persistentNotificationOnAndroid)
            {
                builder.SetAutoCancel(true);
                builder.SetOngoing(false);
            }
            else
            {
                builder.SetAutoCancel(false);
                builder.SetOngoing(true);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                //--Status bar icons.
                if (iMobCoreDroid.NotificationIconWhite != 0)
                    builder.SetSmallIcon(iMobCoreDroid.NotificationIconWhite);
            }
            else
            {
                if (iMobCoreDroid.NotificationIconRed != 0)
                    builder.SetSmallIcon(iMobCoreDroid.NotificationIconRed);
            }

            var context = Application.Context;
            string packageName = context.PackageName;
            Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageName);

            //ajout des extra
            if (dico != null)
            {
                foreach (var elt in dico)
                {
                    intent.PutExtra(elt.Key, elt.Value);
                }
            }

            // NewTask combined with ClearTask starts the launch activity in a fresh task,
            // discarding any activities already in it.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);



            AndroidX.Core.App.TaskStackBuilder stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(Application.Context);
            stackBuilder.AddNextIntent(intent);

            // API 31 and later require a mutability flag on pending intents. UpdateCurrent
            // replaces the extras of an existing pending intent with the same request code, which
            // here is the notification id.
            var pendingIntentFlags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent;

            var pendingIntent = stackBuilder.GetPendingIntent(notificationId, (int)pendingIntentFlags);

            builder.SetContentIntent(pendingIntent);

            //--Content title (first line)
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                builder.SetContentTitle(title);
                builder.SetContentText(body);

                var bigTextStyle = new NotificationCompat.BigTextStyle();
                bigTextStyle.BigText(body);
                builder.SetStyle(bigTextStyle);

                var notificationColor = Color.ParseColor("#EC0941");
                builder.SetColor((int)notificationColor);
            }
            else
            {
                RemoteViews notificationRemote = new RemoteViews(Application.Context.PackageName, iMobServiceEasy.Droid.Resource.Layout.custom_toast);
                notificationRemote.SetTextViewText(iMobServiceEasy.Droid.Resource.Id.title, title);
                notificationRemote.SetTextViewText(iMobServiceEasy.Droid.Resource.Id.body, body);
                builder.SetContent(notificationRemote);
            }

            //Affiche la notification
            var notification = builder.Build();
            var notificationManager = NotificationManager.FromContext(Application.Context);

            notificationManager.Notify(notificationId, notification);

        }

        public void Cancel(int notificationId)
        {
            NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager.Cancel(notificationId);
        }

        public void CancelAll()
        {
            NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager.CancelAll();

        }

        /// <summary>
        /// Anything other than an Activity, or an Activity without extras, gives an empty
        /// dictionary. Values are read with GetString, so extras that are not strings come back
        /// null.
        /// </summary>
        public Dictionary<string, string> GetDictionary(object obj)
        {
            Dictionary<string, string> dico = new Dictionary<string, string>();
            if (obj != null && obj is Activity activity)
            {
                var keys = activity?.Intent?.Extras?.KeySet();
                if (keys != null)
                {
                    foreach (var key in keys)
                        dico.Add(key, activity.Intent.Extras.GetString(key));
                }
            }
            return dico;
        }
    }
}
