using System;
using System.Windows;
using DSPcore.lib;

namespace DSP.Controls.Themes
{
    /// <summary>
    /// The theme the windows and controls merge: styles, colours and icons, with the strings of
    /// the language in pgmConfig.Lang.
    /// </summary>
    public static class ThemeControl
    {
        public delegate void ThemeChange(ResourceDictionary theme);

        /// <summary>
        /// Raised after CurrentTheme has changed.
        /// </summary>
        public static event ThemeChange evnThemeChangeX;

        private static ResourceDictionary theme;

        public static ResourceDictionary CurrentTheme
        {
            get
            {
                if (theme == null)
                {
                    theme = Load(kStruct.pgmConfig.Lang);
                }
                return theme;
            }
        }

        /// <summary>
        /// Switches the program to a language and tells every open window.
        /// </summary>
        public static void SetLanguage(kStruct.Language lang)
        {
            kStruct.pgmConfig.Lang = lang;
            theme = Load(lang);
            evnThemeChangeX?.Invoke(theme);
        }

        private static ResourceDictionary Load(kStruct.Language lang)
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/DSP.Controls;component/Themes/Theme.xaml", UriKind.Relative) });
            string strings = lang == kStruct.Language.Thai ? "Strings.TH.xaml" : "Strings.EN.xaml";
            dict.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/DSP.Controls;component/Themes/" + strings, UriKind.Relative) });
            return dict;
        }
    }
}
