/*
 * Joins the first two bound values with one space and treats any non-string or null as empty, so
 * two nulls give a single space; converting back throws.
 */
using System.Globalization;


namespace EvriRex.Converter
{
    public class StringConcatMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            var str1 = values[0] as string ?? "";
            var str2 = values[1] as string ?? "";
            return str1 + " " + str2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
