/*
 * String names for three label value kinds: text, date, dropdown.
 */
namespace Mddso.Common.Constants;

public static class LabelValueTypes
{
    public const string Text = "Text";
    public const string Date = "Date";
    public const string Dropdown = "Dropdown";
}
