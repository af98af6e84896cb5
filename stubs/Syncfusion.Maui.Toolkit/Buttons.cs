// Stand-in for Syncfusion.Maui.Toolkit (not served here): only the members this app calls.
namespace Syncfusion.Maui.Toolkit.Buttons;

/// <summary>A plain button.</summary>
public class SfButton : Button
{
}
