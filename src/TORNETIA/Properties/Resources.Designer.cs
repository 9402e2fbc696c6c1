namespace TORNETIA.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("TORNETIA.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Failure_Memory => ResourceManager.GetString("Failure_Memory", Culture);

        internal static string Bad_ID => ResourceManager.GetString("Bad_ID", Culture);

        internal static string Failure_ID => ResourceManager.GetString("Failure_ID", Culture);

        internal static string MBTitle_Warning => ResourceManager.GetString("MBTitle_Warning", Culture);

        internal static Bitmap screentone1 => (Bitmap)ResourceManager.GetObject("screentone1", Culture);

        internal static Bitmap screentone2 => (Bitmap)ResourceManager.GetObject("screentone2", Culture);
    }
}
