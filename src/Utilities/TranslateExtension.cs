namespace EvriRex;

/// <summary>
/// local:Translate, a markup extension: a one-way binding to the text of the AppResources key in
/// Name (also given positionally), formatted by StringFormat, which follows the language chosen in
/// LocalizationResourceManager.
/// </summary>
[ContentProperty(nameof(Name))]
[AcceptEmptyServiceProvider]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Name { get; set; }

    public string StringFormat { get; set; } = "{0}";

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        return new Binding($"[{Name}]", BindingMode.OneWay, source: LocalizationResourceManager.Instance, stringFormat: StringFormat);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
    {
        return ProvideValue(serviceProvider);
    }
}
