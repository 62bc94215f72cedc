namespace VALVINOR.Enums;

/// <summary>
/// Options a visual provider gets when an element is selected for a property.
/// </summary>
[Flags]
public enum ElementSelectorOptions
{
    None = 0
}
