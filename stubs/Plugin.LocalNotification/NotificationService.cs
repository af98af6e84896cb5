// Stand-in for Plugin.LocalNotification (not served here): only the members this app calls.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public interface INotificationService
{
    Task<bool> AreNotificationsEnabled();

    Task<bool> RequestNotificationPermission();

    Task<bool> Show(NotificationRequest request);
}

public static class LocalNotificationCenter
{
    public static INotificationService Current { get; } = new ConsoleNotificationService();
}

/// <summary>
/// Notifications without a phone: permission starts refused and is granted when asked for; a shown
/// notification is written to the console.
/// </summary>
class ConsoleNotificationService : INotificationService
{
    bool enabled;

    public Task<bool> AreNotificationsEnabled() => Task.FromResult(enabled);

    public Task<bool> RequestNotificationPermission()
    {
        enabled = true;
        return Task.FromResult(enabled);
    }

    public Task<bool> Show(NotificationRequest request)
    {
        var subtitle = string.IsNullOrEmpty(request.Subtitle) ? "" : $" ({request.Subtitle})";
        Console.WriteLine($"[notification] {request.Title}{subtitle}: {request.Description}");
        return Task.FromResult(true);
    }
}

public static class LocalNotificationExtensions
{
    /// <summary>Registers <see cref="LocalNotificationCenter.Current"/> as the app's notification service.</summary>
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton(LocalNotificationCenter.Current);
        return builder;
    }
}
