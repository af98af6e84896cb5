// Stand-in for CommunityToolkit.Maui (not served here): only the members this app calls.
namespace CommunityToolkit.Maui.Core;

/// <summary>How a snackbar would look; kept, not drawn.</summary>
public class SnackbarOptions
{
    public Color BackgroundColor { get; set; }

    public Color TextColor { get; set; }

    public Color ActionButtonTextColor { get; set; }

    public CornerRadius CornerRadius { get; set; }

    public Microsoft.Maui.Font Font { get; set; }

    public Microsoft.Maui.Font ActionButtonFont { get; set; }
}

public enum ToastDuration
{
    Short,
    Long,
}
