// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.TextInputLayout;

/// <summary>An input view (its content) with a hint above it.</summary>
[ContentProperty(nameof(Content))]
public class SfTextInputLayout : ContentView
{
    public static readonly BindableProperty HintProperty =
        BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }
}
