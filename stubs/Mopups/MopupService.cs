// Stand-in for Mopups (not served here): only the members this app calls.
using Mopups.Pages;

namespace Mopups.Services;

/// <summary>
/// The stack of popups shown over the app. A pushed popup belongs to the application (so its resource
/// and alert lookups reach the app) and appears; a popped or removed one leaves it and disappears.
/// </summary>
public class MopupService
{
    readonly List<PopupPage> popupStack = new();

    public static MopupService Instance { get; } = new();

    /// <summary>The popups shown, the topmost last.</summary>
    public IReadOnlyList<PopupPage> PopupStack => popupStack.AsReadOnly();

    public Task PushAsync(PopupPage page, bool animate = true)
    {
        popupStack.Add(page);
        if (Application.Current is not null)
            page.Parent = Application.Current.Windows.FirstOrDefault() ?? (Element)Application.Current;
        page.SendAppearing();
        return Task.CompletedTask;
    }

    /// <summary>Takes the topmost popup off; nothing happens when none is shown.</summary>
    public Task PopAsync(bool animate = true)
    {
        if (popupStack.Count > 0)
            Remove(popupStack[^1]);
        return Task.CompletedTask;
    }

    public Task RemovePageAsync(PopupPage page, bool animate = true)
    {
        if (popupStack.Contains(page))
            Remove(page);
        return Task.CompletedTask;
    }

    void Remove(PopupPage page)
    {
        popupStack.Remove(page);
        page.SendDisappearing();
        page.Parent = null;
    }
}
