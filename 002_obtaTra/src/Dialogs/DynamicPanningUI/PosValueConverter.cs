/*
 * Formats a number of seconds as hours:minutes:seconds.milliseconds text for display. For example,
 * 3725.5 becomes 01:02:05.500.
 */
using System;
using System.Windows.Data;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    [ValueConversion(typeof(double), typeof(string))]
    public class PosValueConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Rounding to three places first keeps milliseconds exact. Only the Hours component is
            // shown, so whole days are dropped.
            TimeSpan ts = TimeSpan.FromSeconds(Math.Round((double)value,3));
            return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") + "." + ts.Milliseconds.ToString("000");
        }   

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
