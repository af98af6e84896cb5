// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.Accordion;

/// <summary>A vertical list of <see cref="AccordionItem"/>s; being a layout, BindableLayout fills it.</summary>
public class SfAccordion : VerticalStackLayout
{
}

/// <summary>One entry of an accordion: its Header above its Content, both held as its children.</summary>
public class AccordionItem : VerticalStackLayout
{
    public static readonly BindableProperty HeaderProperty =
        BindableProperty.Create(nameof(Header), typeof(View), typeof(AccordionItem),
            propertyChanged: (bindable, oldValue, newValue) => ((AccordionItem)bindable).Replace((View)oldValue, (View)newValue, 0));

    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(AccordionItem),
            propertyChanged: (bindable, oldValue, newValue) => ((AccordionItem)bindable).Replace((View)oldValue, (View)newValue, int.MaxValue));

    public View Header
    {
        get => (View)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    // The header goes first and the content last, whichever of them is set first.
    void Replace(View oldView, View newView, int index)
    {
        if (oldView is not null)
            Children.Remove(oldView);
        if (newView is not null)
            Children.Insert(Math.Min(index, Children.Count), newView);
    }
}
