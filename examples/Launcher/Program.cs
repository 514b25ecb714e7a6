/*
 * Starts the app in a console the way Android would: it builds the app's context from the package
 * name and MainActivity's assembly, takes the launch intent from that context's package manager,
 * creates the activity with it and runs its OnCreate through Instrumentation. Main then prints the
 * started component and the notification channel that OnCreate created, if there is one.
 */
using System;
using Android.App;
using Android.Content;
using iMobServiceEasy.Droid;

namespace Launcher
{
    /// <summary>
    /// Plays Android's part in starting the app: its context, its launch intent, its main activity.
    /// </summary>
    public static class Program
    {
        public const string PackageName = "com.imob.serviceeasy";

        public static MainActivity Start()
        {
            // This has to come first, because each Activity takes its package from
            // Application.Context when it is constructed.
            Application.Context = new Context(PackageName, typeof(MainActivity).Assembly);
            var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(PackageName);
            var activity = new MainActivity { Intent = intent };
            new Instrumentation().CallActivityOnCreate(activity, null);
            return activity;
        }

        static void Main()
        {
            var activity = Start();
            Console.WriteLine("Started " + activity.Intent.Component.ClassName + " in " + activity.PackageName);
            var channel = NotificationManager.FromContext(activity).GetNotificationChannel(MainActivity.CHANNEL_ID);
            Console.WriteLine(channel == null ? "No notification channel" : "Notification channel: " + channel.Id + " (" + channel.Name + ", importance " + channel.Importance + ")");
        }
    }
}
