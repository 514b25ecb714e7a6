/*
 * Declares the platform calls that show, cancel or clear local notifications by an integer id,
 * with optional string extras.
 */
using System.Collections.Generic;

namespace iMobCore.DependencyServices
{
    public interface IDS_LocalNotificationService
    {
        void Show(string title, string body, int notificationId, Dictionary<string, string> dico = null, bool persistentNotificationOnAndroid = false);
        void Cancel(int notificationId);
        void CancelAll();
        Dictionary<string, string> GetDictionary(object obj);
    }
}
