// Stand-in for Plugin.LocalNotification (not served here): only the members this app calls.
using Plugin.LocalNotification.AndroidOption;

namespace Plugin.LocalNotification;

public enum NotificationCategoryType
{
    None,
    Alarm,
}

/// <summary>One notification to show.</summary>
public class NotificationRequest
{
    public int NotificationId { get; set; }

    public string Title { get; set; }

    public string Subtitle { get; set; }

    public string Description { get; set; }

    public int BadgeNumber { get; set; }

    public NotificationCategoryType CategoryType { get; set; }

    public AndroidOptions Android { get; set; } = new();
}
