namespace PostHelper.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("PostHelper.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap fetch_1_
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("fetch_1_"); }
        }

        internal static global::System.Drawing.Bitmap cross
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cross"); }
        }
    }
}
