/*
 * Maps a bound flag to an element's visibility, hiding it when the flag is set, and maps back for
 * two-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DSP.Controls.Themes
{
    /// <summary>
    /// The inverse of BooleanToVisibilityConverter: true collapses the element, false shows it.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as not set, so the element stays visible.
            return (value is bool b && b) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to false; Hidden, Collapsed or a non-Visibility value all
            // give true.
            return !(value is Visibility v && v == Visibility.Visible);
        }
    }
}
