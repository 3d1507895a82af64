namespace Asgard3.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's images and strings, read from Properties\Resources.resx (compiled by resgen).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Asgard3.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap Clan0 => (Bitmap)ResourceManager.GetObject("Clan0", Culture);
        internal static Bitmap Clan1 => (Bitmap)ResourceManager.GetObject("Clan1", Culture);
        internal static Bitmap Clan2 => (Bitmap)ResourceManager.GetObject("Clan2", Culture);
        internal static Bitmap Clan3 => (Bitmap)ResourceManager.GetObject("Clan3", Culture);
        internal static Bitmap Clan4 => (Bitmap)ResourceManager.GetObject("Clan4", Culture);
        internal static Bitmap red => (Bitmap)ResourceManager.GetObject("red", Culture);
        internal static Bitmap green => (Bitmap)ResourceManager.GetObject("green", Culture);
        internal static Bitmap blue => (Bitmap)ResourceManager.GetObject("blue", Culture);
        internal static Bitmap yellow => (Bitmap)ResourceManager.GetObject("yellow", Culture);
        internal static Bitmap black => (Bitmap)ResourceManager.GetObject("black", Culture);
        internal static string CheckForUpdatesInvalidValue => ResourceManager.GetString("CheckForUpdatesInvalidValue", Culture);
        internal static string DownloadingVersionByteFile => ResourceManager.GetString("DownloadingVersionByteFile", Culture);
    }
}
