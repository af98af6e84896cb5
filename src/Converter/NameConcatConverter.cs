/*
 * Turns a bound Employee into one display string of name and surname; any other value, null
 * included, shows as empty text.
 */
using System.Globalization;
using EvriRex.Models;

namespace EvriRex.Converter
{
    /// <summary>
    /// Shows an employee as "Name Sirname".
    /// </summary>
    public class NameConcatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null Name or Sirname interpolates as empty, so a name alone shows with a trailing
            // space.
            return value is Employee employee ? $"{employee.Name} {employee.Sirname}" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
