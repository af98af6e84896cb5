// Stand-in for CommunityToolkit.Maui (not served here): only the members this app calls.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

/// <summary>A snackbar; showing it writes its message to the console.</summary>
public class Snackbar
{
    readonly string message;

    Snackbar(string message) => this.message = message;

    public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK",
        TimeSpan? duration = null, SnackbarOptions? visualOptions = null, IView? anchor = null) => new(message);

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Console.WriteLine($"[snackbar] {message}");
        return Task.CompletedTask;
    }
}

/// <summary>A toast; showing it writes its message to the console.</summary>
public class Toast
{
    readonly string message;

    Toast(string message) => this.message = message;

    public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new(message);

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Console.WriteLine($"[toast] {message}");
        return Task.CompletedTask;
    }
}

public static class SnackbarVisualElementExtensions
{
    /// <summary>Shows a snackbar for the element.</summary>
    public static Task DisplaySnackbar(this VisualElement visualElement, string message, Action? action = null,
        string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions? visualOptions = null,
        CancellationToken token = default) =>
        Snackbar.Make(message, action, actionButtonText, duration, visualOptions, visualElement).Show(token);
}
