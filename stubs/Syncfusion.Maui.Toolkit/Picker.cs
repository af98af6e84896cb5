// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.Picker;

public enum PickerMode
{
    Default,
    Dialog,
}

public enum PickerTimeFormat
{
    HH_mm,
}

public class PickerFooterView
{
    public double Height { get; set; }
}

/// <summary>
/// A time picker that keeps its selected time and open state. Nothing is drawn; whoever stands for the
/// user sets SelectedTime and presses OK or Cancel through <see cref="SendOkButtonClicked"/> and
/// <see cref="SendCancelButtonClicked"/>.
/// </summary>
public class SfTimePicker : View
{
    public static readonly BindableProperty ModeProperty =
        BindableProperty.Create(nameof(Mode), typeof(PickerMode), typeof(SfTimePicker), PickerMode.Default);

    public static readonly BindableProperty FormatProperty =
        BindableProperty.Create(nameof(Format), typeof(PickerTimeFormat), typeof(SfTimePicker), PickerTimeFormat.HH_mm);

    public static readonly BindableProperty FooterViewProperty =
        BindableProperty.Create(nameof(FooterView), typeof(PickerFooterView), typeof(SfTimePicker));

    public static readonly BindableProperty SelectedTimeProperty =
        BindableProperty.Create(nameof(SelectedTime), typeof(TimeSpan?), typeof(SfTimePicker), null, BindingMode.TwoWay);

    public static readonly BindableProperty IsOpenProperty =
        BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfTimePicker), false);

    public PickerMode Mode
    {
        get => (PickerMode)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public PickerTimeFormat Format
    {
        get => (PickerTimeFormat)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    public PickerFooterView FooterView
    {
        get => (PickerFooterView)GetValue(FooterViewProperty);
        set => SetValue(FooterViewProperty, value);
    }

    public TimeSpan? SelectedTime
    {
        get => (TimeSpan?)GetValue(SelectedTimeProperty);
        set => SetValue(SelectedTimeProperty, value);
    }

    /// <summary>Whether the dialog is open.</summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public event EventHandler<EventArgs> OkButtonClicked;

    public event EventHandler<EventArgs> CancelButtonClicked;

    /// <summary>Presses the dialog's OK button.</summary>
    public void SendOkButtonClicked() => OkButtonClicked?.Invoke(this, EventArgs.Empty);

    /// <summary>Presses the dialog's Cancel button.</summary>
    public void SendCancelButtonClicked() => CancelButtonClicked?.Invoke(this, EventArgs.Empty);
}
