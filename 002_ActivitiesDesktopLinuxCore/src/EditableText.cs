using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Client for the org.a11y.atspi.EditableText interface of the one object at Path.
    /// </summary>
    internal class EditableText : AccessibilityBaseObject, IEditableText
    {
        public const string Interface = "org.a11y.atspi.EditableText";
        public EditableText(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}

        /// <summary>
        /// Inserts length characters of text before the character at position; the reply tells
        /// whether the object accepted it.
        /// </summary>
        public Task<bool> InsertTextAsync(int position, string text, int length)
        {
            return Connection.CallMethodAsync(CreateInsertTextMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateInsertTextMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "isi",
                    member: "InsertText");
                writer.WriteInt32(position);
                writer.WriteString(text);
                writer.WriteInt32(length);
                return writer.CreateMessage();
            }
        }
    }
}
