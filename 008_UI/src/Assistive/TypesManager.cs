using System.Collections.ObjectModel;
using Avalonia.Threading;
using VALVINOR;

namespace UI.Assistive;

/// <summary>
/// A type that the variable and parameter type pickers offer, shown by its C# name.
/// </summary>
public class TypeItem
{
    public TypeItem(Type? type, string representation)
    {
        Type = type;
        Representation = representation;
    }

    public TypeItem(Type type) : this(type, type.Representation())
    {
    }

    public Type? Type { get; }

    public string Representation { get; }
}

/// <summary>
/// The types the type pickers' combo boxes list: the common ones, the ones the user added through
/// the type browser, and last the placeholder that opens the browser.
/// </summary>
public static class TypesManager
{
    public static class Placeholders
    {
        /// <summary>The entry that opens the type browser.</summary>
        public static TypeItem NewItem { get; } = new(null, "…");
    }

    public static ObservableCollection<TypeItem> AvailableTypes { get; } = new(
        new[] { typeof(string), typeof(int), typeof(double), typeof(bool), typeof(DateTime), typeof(object) }
            .Select(type => new TypeItem(type))
            .Append(Placeholders.NewItem));

    public static TypeItem? FindType(Type type) => AvailableTypes.FirstOrDefault(item => item.Type == type);

    /// <summary>
    /// Adds the type before the placeholder. The combo boxes show the list, so the change is made
    /// on the UI thread.
    /// </summary>
    public static TypeItem AddUserType(Type type)
    {
        var item = new TypeItem(type);
        Dispatcher.UIThread.Invoke(() => AvailableTypes.Insert(AvailableTypes.Count - 1, item));
        return item;
    }
}
