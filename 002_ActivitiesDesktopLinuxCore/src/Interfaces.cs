using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// The members of org.a11y.atspi.Action that the element uses.
    /// </summary>
    internal interface IAction
    {
        Task<int> GetNActionsAsync();
        Task<string> GetNameAsync(int index);
        Task<bool> DoActionAsync(int index);
    }

    /// <summary>
    /// The members of org.a11y.atspi.Component that the element and the provider use.
    /// </summary>
    internal interface IComponent
    {
        Task<(string, ObjectPath)> GetAccessibleAtPointAsync(int x, int y, uint coordType);
        Task<(int x, int y, int w, int h)> GetExtentsAsync(uint coordType);
        Task<(int x, int y)> GetPositionAsync(uint coordType);
        Task<bool> GrabFocusAsync();
    }

    /// <summary>
    /// The members of org.a11y.atspi.Text that the element uses.
    /// </summary>
    internal interface IText
    {
        Task<int> GetCharacterCountAsync();
        Task<string> GetTextAsync(int startOffset, int endOffset);
    }

    /// <summary>
    /// The members of org.a11y.atspi.EditableText that the element uses.
    /// </summary>
    internal interface IEditableText
    {
        Task<bool> InsertTextAsync(int position, string text, int length);
    }
}
