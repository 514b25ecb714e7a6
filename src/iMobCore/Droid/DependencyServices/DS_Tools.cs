/*
 * Android device helpers for killing the process, reading the screen orientation from the app
 * context's configuration, getting the current culture's two-letter language code in lower case,
 * and reading the Android ID from secure settings.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using iMobCore.DependencyServices;
using Plugin.CurrentActivity;
using Android.App;
using System;
using Xamarin.Essentials;
using iMobCore.Exif;

namespace iMobCore.Droid.DependencyServices
{
    public class DS_Tools : IDS_Tools
    {
        public void ExitApplication()
        {
            // Sends SIGKILL to this process, so it ends at once without lifecycle callbacks or
            // finally blocks running.
            Process.SendSignal(Process.MyPid(), Signal.Kill);
        }

        eDeviceOrientations IDS_Tools.Orientation
        {
            get
            {
                // Casts Android's integer orientation directly, so eDeviceOrientations must use
                // the same numeric values.
                return (eDeviceOrientations)CrossCurrentActivity.Current.AppContext.Resources.Configuration.Orientation;
            }
        }
        public string GetTwoLetterISOLanguageName()
        {
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
        }

        /// <summary>
        /// Returns the Android ID from secure settings.
        /// </summary>
        public string GetUUID()
        {
#pragma warning disable XI0001 // Type or member is obsolete
            string deviceId = Settings.Secure.GetString(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.ContentResolver, Settings.Secure.AndroidId);
            return deviceId;
#pragma warning restore XI0001 // Type or member is obsolete
        }
    }
}
