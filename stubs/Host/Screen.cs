// Stand-in for the phone's screen: shows a page as text, numbering what can be acted on.
using System.Runtime.CompilerServices;
using System.Text;
using Syncfusion.Maui.Toolkit.Picker;
using Syncfusion.Maui.Toolkit.SegmentedControl;
using Syncfusion.Maui.Toolkit.TextInputLayout;
using ZXing.Net.Maui.Controls;

namespace Host;

public sealed class Screen
{
    // The views made from list item templates, kept so that a numbered item stays the same view.
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new();

    readonly StringBuilder text = new();

    /// <summary>
    /// What can be acted on, numbered from 1 in the order shown.
    /// </summary>
    public List<Element> Actions { get; } = new();

    public override string ToString() => text.ToString();

    public static Screen Of(Element element)
    {
        var screen = new Screen();
        if (element is Page page)
        {
            screen.text.AppendLine($"== {Title(page)} ==");
            foreach (var item in page.ToolbarItems)
                screen.Act(item, $"toolbar {item.Text}", 0);
        }
        screen.Walk(element, 0);
        return screen;
    }

    /// <summary>
    /// The flyout: the visible sections and the footer.
    /// </summary>
    public static Screen Flyout(Shell shell)
    {
        var screen = new Screen();
        screen.text.AppendLine("== Menu ==");
        foreach (var content in Sections(shell).Where(c => c.IsVisible))
            screen.text.AppendLine($"  {content.Title} (go {content.Route})");
        if (shell.FlyoutFooter is View footer)
            screen.Walk(footer, 0);
        return screen;
    }

    public static IEnumerable<ShellContent> Sections(Shell shell) =>
        shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items);

    static string Title(Page page) =>
        !string.IsNullOrEmpty(page.Title) ? page.Title
        : (page.Parent as ShellContent ?? (page.Parent as ShellSection)?.CurrentItem)?.Title ?? page.GetType().Name;

    void Line(string line, int depth)
    {
        if (!string.IsNullOrWhiteSpace(line))
            text.Append(' ', depth * 2).AppendLine(line);
    }

    void Act(Element element, string line, int depth)
    {
        Actions.Add(element);
        Line($"[{Actions.Count}] {line}", depth);
    }

    void Walk(Element element, int depth)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            Act(view, "tap:", depth++);
        switch (element)
        {
            case Label label:
                Line(label.Text ?? label.FormattedText?.ToString(), depth);
                break;
            case Entry entry:
                // A filled password entry shows "****" whatever its length, where a phone draws
                // one dot per character.
                Act(entry, $"entry \"{entry.Placeholder ?? (entry.Parent as SfTextInputLayout)?.Hint}\": {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}", depth);
                break;
            case Button button:
                Act(button, $"button {button.Text ?? SemanticProperties.GetDescription(button)}", depth);
                break;
            case Picker picker:
                Act(picker, $"picker {picker.Title}: {picker.SelectedItem} ({Choices(picker.ItemsSource)})", depth);
                break;
            case SfSegmentedControl segments:
                Act(segments, $"segments: {segments.SelectedIndex} ({Choices(segments.ItemsSource)})", depth);
                break;
            case SfTimePicker time:
                Act(time, $"time {time.SelectedTime:hh\\:mm}", depth);
                break;
            case CameraBarcodeReaderView:
                Line("camera: scan <text>", depth);
                break;
            case BarcodeGeneratorView code:
                Line($"QR code: {code.Value}", depth);
                break;
            case ItemsView list:
                foreach (var itemView in ItemViews(list))
                    Walk(itemView, depth);
                return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child, depth);
    }

    static string Choices(System.Collections.IEnumerable items) =>
        items == null ? "" : string.Join(" | ", items.Cast<object>().Select((item, i) => $"{i} {ItemText(item)}"));

    static string ItemText(object item) => item is SfSegmentItem segment ? segment.Text ?? "icon" : item?.ToString();

    /// <summary>
    /// A list's items, each shown through its item template as the platform's list would.
    /// </summary>
    static IEnumerable<View> ItemViews(ItemsView list)
    {
        // Every item gets a view at once, kept for as long as the list lives and keyed by the
        // item, so equal items share one view. A phone's list, by contrast, makes views only for
        // items scrolled into sight.
        var views = itemViews.GetOrCreateValue(list);
        foreach (var item in list.ItemsSource?.Cast<object>() ?? [])
        {
            if (!views.TryGetValue(item, out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.Parent = list;
                view.BindingContext = item;
                views[item] = view;
            }
            yield return view;
        }
    }
}
