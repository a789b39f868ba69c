using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// Both directions negate, and a null or non-bool value throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
