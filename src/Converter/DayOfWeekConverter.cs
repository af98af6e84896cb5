using System.Globalization;

namespace EvriRex.Converter
{
    public class DayOfWeekConverter : IValueConverter
    {
        /// <summary>
        /// Ignores the culture passed by the binding and always uses the app's configured language
        /// for the weekday name.
        /// </summary>
        object? IValueConverter.Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {

            if(value is DateTime date)
            {

                // Get the CultureInfo object for the configured language
                culture = CultureInfo.GetCultureInfo(App.LocalSetting.DefaultLanguage);

                // Format the date to get the weekday name in that language
                return " " + date.ToString("dddd",culture);


            }
            return "";
        }

        object IValueConverter.ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
