// Stand-in for Plugin.LocalNotification (not served here): only the members this app calls.
namespace Plugin.LocalNotification.AndroidOption;

public enum AndroidPriority
{
    Default,
    High,
}

/// <summary>A drawable of the Android app, by resource name.</summary>
public class AndroidIcon
{
    public string ResourceName { get; set; }
}

/// <summary>A colour of the Android app, by resource name.</summary>
public class AndroidColor
{
    public string ResourceName { get; set; }
}

/// <summary>How the notification looks on Android; kept, not used here.</summary>
public class AndroidOptions
{
    public AndroidIcon IconSmallName { get; set; } = new();

    public AndroidIcon IconLargeName { get; set; } = new();

    public AndroidColor Color { get; set; } = new();

    public AndroidPriority Priority { get; set; } = AndroidPriority.Default;
}
