/*
 * Declares platform calls that quit the app and read the device orientation, the two-letter
 * language code and an id string.
 */
namespace iMobCore.DependencyServices
{
    public interface IDS_Tools
    {
        void ExitApplication();
        eDeviceOrientations Orientation { get; }
        string GetTwoLetterISOLanguageName();
        string GetUUID();
    }

    /// <summary>
    /// Same values as Android's configuration orientation.
    /// </summary>
    public enum eDeviceOrientations
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }
}
