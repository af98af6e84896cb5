// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.SegmentedControl;

/// <summary>A row of segments; it keeps its items and selection and reports each change of the selection.</summary>
public class SfSegmentedControl : View
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(SfSegmentedControl));

    /// <summary>
    /// In this stub, each change of SelectedIndex, whether set in code or through a binding, raises
    /// SelectionChanged with only the new index; Syncfusion's SelectionChangedEventArgs also
    /// carries the old index and the old and new values.
    /// </summary>
    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int?), typeof(SfSegmentedControl),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((SfSegmentedControl)bindable).SelectionChanged?.Invoke(bindable, new SelectionChangedEventArgs((int?)newValue)));

    public static readonly BindableProperty TextStyleProperty =
        BindableProperty.Create(nameof(TextStyle), typeof(SegmentTextStyle), typeof(SfSegmentedControl));

    public static readonly BindableProperty SegmentHeightProperty =
        BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl));

    public static readonly BindableProperty SegmentWidthProperty =
        BindableProperty.Create(nameof(SegmentWidth), typeof(double), typeof(SfSegmentedControl));

    /// <summary>Strings or <see cref="SfSegmentItem"/>s, one per segment.</summary>
    public System.Collections.IEnumerable ItemsSource
    {
        get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public int? SelectedIndex
    {
        get => (int?)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public SegmentTextStyle TextStyle
    {
        get => (SegmentTextStyle)GetValue(TextStyleProperty);
        set => SetValue(TextStyleProperty, value);
    }

    public double SegmentHeight
    {
        get => (double)GetValue(SegmentHeightProperty);
        set => SetValue(SegmentHeightProperty, value);
    }

    public double SegmentWidth
    {
        get => (double)GetValue(SegmentWidthProperty);
        set => SetValue(SegmentWidthProperty, value);
    }

    /// <summary>Raised whenever <see cref="SelectedIndex"/> changes.</summary>
    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
}

public class SelectionChangedEventArgs : EventArgs
{
    public SelectionChangedEventArgs(int? newIndex) => NewIndex = newIndex;

    public int? NewIndex { get; }
}

public class SegmentTextStyle : BindableObject
{
    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentTextStyle));

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }
}

public class SfSegmentItem
{
    public ImageSource ImageSource { get; set; }

    public string Text { get; set; }
}
