// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.Shimmer;

/// <summary>Shows its content; the loading placeholder (CustomView) and IsActive are kept, nothing is animated.</summary>
[ContentProperty(nameof(Content))]
public class SfShimmer : ContentView
{
    public static readonly BindableProperty IsActiveProperty =
        BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SfShimmer));

    public static readonly BindableProperty CustomViewProperty =
        BindableProperty.Create(nameof(CustomView), typeof(View), typeof(SfShimmer));

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public View CustomView
    {
        get => (View)GetValue(CustomViewProperty);
        set => SetValue(CustomViewProperty, value);
    }
}
