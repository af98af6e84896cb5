using CommunityToolkit.Maui.Converters;

namespace EvriRex.Converter
{
    /// <summary>
    /// The toolkit's InvertedBoolConverter under the name the pages use.
    /// </summary>
    public class InverseBoolConverter : InvertedBoolConverter
    {
    }
}
