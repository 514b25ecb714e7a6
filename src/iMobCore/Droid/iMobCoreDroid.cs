namespace iMobCore.Droid
{
    /// <summary>
    /// Set by the app when it starts: the drawables of the local notifications' small icon.
    /// </summary>
    public static class iMobCoreDroid
    {
        public static int NotificationIconWhite;
        public static int NotificationIconRed;
    }
}
