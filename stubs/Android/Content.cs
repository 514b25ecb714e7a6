// Stand-in for Android's contexts, intents and resources (Android.Content in Mono.Android). The host
// (the launcher or a test) makes the app's context from its package name and assembly; the
// resources' configuration is the device's and the host may change it.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public Context(string packageName, Assembly app)
        {
            PackageName = packageName;
            PackageManager = new PackageManager(packageName, app);
        }

        protected Context(Context baseContext) : this(baseContext.PackageName, baseContext.PackageManager.App)
        {
        }

        public string PackageName { get; }
        public PackageManager PackageManager { get; }
        public Resources Resources => Resources.System;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver
    {
    }

    public record ComponentName(string PackageName, string ClassName);

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        /// <summary>
        /// Null while no extra was put.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        internal readonly Assembly App;
        readonly string packageName;

        internal PackageManager(string packageName, Assembly app)
        {
            this.packageName = packageName;
            App = app;
        }

        /// <summary>
        /// An intent for the package's launcher activity ([Activity(MainLauncher = true)]), or null
        /// for another package or one that has none.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (packageName != this.packageName || launcher == null)
                return null;
            return new Intent { Component = new ComponentName(packageName, launcher.FullName), Flags = ActivityFlags.NewTask };
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();
    }
}
