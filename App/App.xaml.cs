using System.Windows;

namespace DSP.App
{
    /// <summary>
    /// The program's start: the theme is merged for every window, then the main window opens.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// --search IP points the device search at one address instead of the LAN broadcast.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            for (int i = 0; i + 1 < e.Args.Length; i++)
            {
                if (e.Args[i] == "--search")
                {
                    DSPcore.lib.kStruct.pgmConfig.SearchIP = e.Args[i + 1];
                }
            }
            Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
            base.OnStartup(e);
        }
    }
}
