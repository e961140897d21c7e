/*
 * Multi-binding converter that returns the first value times the second, which is rounded to an
 * integer first: 30 and 4 give 120.0, while 30 and 2.5 give 60.0 because 2.5 rounds to 2.
 * Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace valrarex.Models
{
    public class MultiHeigthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(values[0]) * System.Convert.ToInt32(values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
