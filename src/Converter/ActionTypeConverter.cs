/*
 * Turns an action code, given as an int or its string form, into display text: the code followed
 * by a localized label for going to or leaving work. Any other value shows "Unknown", and
 * converting back throws.
 */
using System.Globalization;

namespace EvriRex.Converter
{
    public class ActionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int actionTypeInt)
            {
                // For example, 1 yields "1 " followed by the GettingOffWork resource text; only 0
                // and 1 are recognised.
                return actionTypeInt switch
                {
                    0 => "0 " + LocalizationResourceManager.Instance["GoingToWork"].ToString(),
                    1 => "1 " + LocalizationResourceManager.Instance["GettingOffWork"].ToString(),
                    _ => "Unknown"
                };
            }
            else if (value is string actionTypeStr)
            {
                return actionTypeStr switch
                {
                    "0" => "0 " + LocalizationResourceManager.Instance["GoingToWork"].ToString(),
                    "1" => "1 " + LocalizationResourceManager.Instance["GettingOffWork"].ToString(),
                    _ => "Unknown"
                };
            }
            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
