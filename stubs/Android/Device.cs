// Stand-in for the rest of the Android platform that the app calls (Mono.Android's OS, provider,
// location, widget and text parts, Plugin.CurrentActivity, Xamarin.Android.Net). The device's state
// is static, as a device's is: the host may set its API level.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Android.Content;
using Android.Text;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        N = 24,
        O = 26,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.S;
        }
    }

    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.GetValueOrDefault(key);

        public ICollection<string> KeySet() => values.Keys;
    }

    public enum Signal
    {
        Kill = 9
    }

    public static class Process
    {
        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int signal);

        public static int MyPid() => Environment.ProcessId;

        public static void SendSignal(int pid, Signal signal) => kill(pid, (int)signal);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            // Made once per device: 64 random bits in hex.
            static readonly string androidId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? androidId : null;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Android renumbers the ids of library resources here; the app has none.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Locations
{
    public enum Format
    {
        Degrees,
        Minutes,
        Seconds
    }

    public static class Location
    {
        /// <summary>
        /// "ddd", "ddd:mm.mmmmm" or "ddd:mm:ss.sssss", in the current culture.
        /// </summary>
        public static string Convert(double coordinate, Format outputType)
        {
            var text = coordinate < 0 ? "-" : "";
            coordinate = Math.Abs(coordinate);
            for (int i = 0; i < (int)outputType; i++)
            {
                var whole = Math.Floor(coordinate);
                text += whole + ":";
                coordinate = (coordinate - whole) * 60;
            }
            return text + coordinate.ToString("0.#####", CultureInfo.CurrentCulture);
        }
    }
}

namespace Android.Text
{
    public interface IInputFilter
    {
    }
}

namespace Android.Widget
{
    public class TextView
    {
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context)
        {
        }

        public IInputFilter[] GetFilters() => filters;

        public void SetFilters(IInputFilter[] filters) => this.filters = filters;
    }

    public class RemoteViews
    {
        readonly Dictionary<int, string> texts = new Dictionary<int, string>();

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }
        public int LayoutId { get; }
        /// <summary>
        /// The texts set, by view id.
        /// </summary>
        public IReadOnlyDictionary<int, string> Texts => texts;

        public void SetTextViewText(int viewId, string text) => texts[viewId] = text;
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Context AppContext => Android.App.Application.Context;
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// .NET's handler does the work here.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
    }
}
