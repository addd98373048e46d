using System.Reflection;

namespace BlueShell;

/// <summary>
/// The start-up code that newer WinForms SDKs generate, written for net48: visual styles, GDI+ text
/// rendering off, and the font the forms were designed for (Segoe UI 9 pt, AutoScaleDimensions 7x15).
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetDefaultFont(new Font("Segoe UI", 9F));
    }

    extension(Application)
    {
        /// <summary>
        /// Sets Control.DefaultFont, the font of every form and control without a font of its own. net48
        /// has no setter for it: under Mono it is the current theme's default_font, under .NET Framework
        /// Control's defaultFont.
        /// </summary>
        public static void SetDefaultFont(Font font)
        {
            Assembly wf = typeof(Control).Assembly;
            object? theme = wf.GetType("System.Windows.Forms.ThemeEngine")?.GetProperty("Current", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
            if (theme != null)
                wf.GetType("System.Windows.Forms.Theme")!.GetField("default_font", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(theme, font);
            else
                typeof(Control).GetField("defaultFont", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, font);
        }
    }
}
