namespace BlueShell.Properties {
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new System.Resources.ResourceManager("BlueShell.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap Zweipunkt => (System.Drawing.Bitmap)ResourceManager.GetObject("Zweipunkt");
    }
}
