// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.BottomSheet;

public enum BottomSheetState
{
    Hidden,
    Collapsed,
    HalfExpanded,
    FullExpanded,
}

/// <summary>
/// A sheet over the page holding <see cref="BottomSheetContent"/> as its content. The sheet and its
/// content are visible in every state but Hidden, the state it starts in.
/// </summary>
public class SfBottomSheet : ContentView
{
    public static readonly BindableProperty BottomSheetContentProperty =
        BindableProperty.Create(nameof(BottomSheetContent), typeof(View), typeof(SfBottomSheet),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var sheet = (SfBottomSheet)bindable;
                sheet.Content = (View)newValue;
                sheet.ShowState();
            });

    public static readonly BindableProperty StateProperty =
        BindableProperty.Create(nameof(State), typeof(BottomSheetState), typeof(SfBottomSheet), BottomSheetState.Hidden,
            propertyChanged: (bindable, oldValue, newValue) => ((SfBottomSheet)bindable).ShowState());

    /// <summary>
    /// CornerRadius, HalfExpandedRatio and CollapseOnOverlayTap are only stored in this stub and
    /// nothing reads them, so the sheet's corners, its half-expanded height and a tap on the
    /// overlay change nothing; in Syncfusion they round the sheet's corners, set the height of the
    /// half-expanded state and collapse the sheet when the overlay is tapped.
    /// </summary>
    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SfBottomSheet), default(CornerRadius));

    public static readonly BindableProperty HalfExpandedRatioProperty =
        BindableProperty.Create(nameof(HalfExpandedRatio), typeof(double), typeof(SfBottomSheet), 0.5);

    public static readonly BindableProperty ContentPaddingProperty =
        BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(SfBottomSheet), default(Thickness),
            propertyChanged: (bindable, oldValue, newValue) => ((SfBottomSheet)bindable).Padding = (Thickness)newValue);

    public static readonly BindableProperty CollapseOnOverlayTapProperty =
        BindableProperty.Create(nameof(CollapseOnOverlayTap), typeof(bool), typeof(SfBottomSheet), false);

    public SfBottomSheet() => ShowState();

    public View BottomSheetContent
    {
        get => (View)GetValue(BottomSheetContentProperty);
        set => SetValue(BottomSheetContentProperty, value);
    }

    public BottomSheetState State
    {
        get => (BottomSheetState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public double HalfExpandedRatio
    {
        get => (double)GetValue(HalfExpandedRatioProperty);
        set => SetValue(HalfExpandedRatioProperty, value);
    }

    public Thickness ContentPadding
    {
        get => (Thickness)GetValue(ContentPaddingProperty);
        set => SetValue(ContentPaddingProperty, value);
    }

    public bool CollapseOnOverlayTap
    {
        get => (bool)GetValue(CollapseOnOverlayTapProperty);
        set => SetValue(CollapseOnOverlayTapProperty, value);
    }

    /// <summary>Opens the sheet half expanded, or keeps the expanded state already set.</summary>
    public void Show()
    {
        if (State is not (BottomSheetState.HalfExpanded or BottomSheetState.FullExpanded))
            State = BottomSheetState.HalfExpanded;
    }

    /// <summary>Hides the sheet and its content.</summary>
    public void Close() => State = BottomSheetState.Hidden;

    void ShowState()
    {
        IsVisible = State != BottomSheetState.Hidden;
        if (BottomSheetContent is not null)
            BottomSheetContent.IsVisible = IsVisible;
    }
}
