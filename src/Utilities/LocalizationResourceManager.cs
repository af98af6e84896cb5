using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace EvriRex;

/// <summary>
/// Gives the texts of Resources/Strings/AppResources*.resx in the chosen culture. Bindings made by
/// TranslateExtension watch the indexer, so SetCulture updates every translated text.
/// </summary>
public class LocalizationResourceManager : INotifyPropertyChanged
{
    private readonly ResourceManager resourceManager =
        new ResourceManager("EvriRex.Resources.Strings.AppResources", typeof(LocalizationResourceManager).Assembly);

    // Kept here rather than read from the calling thread: SetCulture may be called on any thread.
    private CultureInfo culture = CultureInfo.CurrentUICulture;

    private LocalizationResourceManager()
    {
    }

    public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The text of the key in the current culture; the key itself when no resource has it.
    /// </summary>
    public object this[string resourceKey] =>
        resourceManager.GetString(resourceKey, culture) ?? resourceKey;

    public void SetCulture(CultureInfo culture)
    {
        this.culture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // A null name tells bindings that every property, the indexer included, has changed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
