using System.Globalization;

namespace EvriRex.Converter
{
    /// <summary>
    /// Adds the integer parameter to an integer value: Period 0 with parameter 1 shows 1.
    /// </summary>
    public class AddConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value) + System.Convert.ToInt32(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
