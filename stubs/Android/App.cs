// Stand-in for Android's activities and notifications (Android.App in Mono.Android,
// AndroidX.Core.App). The device's notification manager holds its channels and the posted
// notifications by id; like Android it refuses a notification with no small icon and, from API 26,
// drops one whose channel was not created.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Service.Notification;
using Android.Widget;

namespace Android.App
{
    public class Application
    {
        /// <summary>
        /// The app's context, set by the host when it starts the app.
        /// </summary>
        public static Context Context { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public Activity() : base(Application.Context)
        {
        }

        public Intent Intent { get; set; }

        /// <summary>
        /// In this stub OnCreate does nothing, and nothing checks that an override calls it. On
        /// Android, an activity whose OnCreate skips base.OnCreate fails with
        /// SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    /// <summary>
    /// What the system calls to run an activity's steps.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 2,
        AutoCancel = 16
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class Notification
    {
        public string ChannelId { get; internal set; }
        public int Icon { get; internal set; }
        public int Color { get; internal set; }
        public int Priority { get; internal set; }
        public NotificationDefaults Defaults { get; internal set; }
        public NotificationFlags Flags { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public RemoteViews ContentView { get; internal set; }
        /// <summary>
        /// Title, text and big text under "android.title", "android.text" and "android.bigText".
        /// </summary>
        public Bundle Extras { get; } = new Bundle();
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager
    {
        static readonly NotificationManager device = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => device;

        /// <summary>
        /// In this stub, creating a channel whose id already exists replaces the stored channel
        /// outright. Android keeps the existing channel and updates only some of its settings, such
        /// as its name.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public NotificationChannel GetNotificationChannel(string channelId) => channels.GetValueOrDefault(channelId);

        public void DeleteNotificationChannel(string channelId) => channels.Remove(channelId);

        public void Notify(int id, Notification notification)
        {
            if (notification.Icon == 0)
                throw new ArgumentException("Invalid notification (no valid small icon): " + id);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId)))
                return;
            posted[id] = notification;
        }

        public void Cancel(int id) => posted.Remove(id);

        public void CancelAll() => posted.Clear();

        public StatusBarNotification[] GetActiveNotifications() => posted.Select(p => new StatusBarNotification(p.Key, p.Value)).ToArray();
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000
    }

    public class PendingIntent
    {
        internal PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags)
        {
            Intent = intent;
            RequestCode = requestCode;
            Flags = flags;
        }

        public Intent Intent { get; }
        public int RequestCode { get; }
        public PendingIntentFlags Flags { get; }
    }
}

namespace Android.Service.Notification
{
    public record StatusBarNotification(int Id, Android.App.Notification Notification);
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int PriorityMax = 2;

        public class Style
        {
            internal string Text;
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder(Context context) : this(context, null)
            {
            }

            public Builder SetPriority(int priority) => Set(() => notification.Priority = priority);
            public Builder SetDefaults(int defaults) => Set(() => notification.Defaults = (NotificationDefaults)defaults);
            public Builder SetAutoCancel(bool autoCancel) => SetFlag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetOngoing(bool ongoing) => SetFlag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetSmallIcon(int icon) => Set(() => notification.Icon = icon);
            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);
            public Builder SetContentTitle(string title) => Set(() => notification.Extras.PutString("android.title", title));
            public Builder SetContentText(string text) => Set(() => notification.Extras.PutString("android.text", text));
            public Builder SetStyle(Style style) => Set(() => notification.Extras.PutString("android.bigText", style.Text));
            public Builder SetColor(int argb) => Set(() => notification.Color = argb);
            public Builder SetContent(RemoteViews views) => Set(() => notification.ContentView = views);

            /// <summary>
            /// This returns the builder's single Notification on every call, so setters called
            /// after Build also change notifications already built. AndroidX's builder makes a new
            /// Notification on each call.
            /// </summary>
            public Notification Build() => notification;

            Builder SetFlag(NotificationFlags flag, bool on) => Set(() => notification.Flags = on ? notification.Flags | flag : notification.Flags & ~flag);

            Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }

    public class TaskStackBuilder
    {
        /// <summary>
        /// Every added intent is kept here, but the pending intent is built from the last one only.
        /// Android's TaskStackBuilder puts the whole stack into its pending intent.
        /// </summary>
        readonly List<Intent> intents = new List<Intent>();

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// Starts the last intent added, with the ones before it as its back stack.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent(intents.Last(), requestCode, (PendingIntentFlags)flags);
    }
}
