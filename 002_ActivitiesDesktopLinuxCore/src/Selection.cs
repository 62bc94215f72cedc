/*
 * Wraps the accessibility Selection interface of one remote object over D-Bus. Each selection
 * operation writes a method call for Service.Destination and Path and sends it through
 * Connection.CallMethodAsync. Most replies are a single boolean, decoded by ReadMessage_b. The
 * NSelectedChildren property is read through the Get/GetAll helpers, written with a Properties.Set
 * message built here, and watched for changes. ReadProperties and ReadInvalidates decode the reply
 * bodies that GetAll and PropertiesChanged share.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Holds the decoded property values. NSelectedChildren stays 0 when a reply leaves it out.
    /// </summary>
    internal record SelectionProperties
    {
        public int NSelectedChildren { get; set; }
    }
    internal class Selection : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Selection";
        public Selection(AccessibilityBusConnection service, ObjectPath path) : base(service, path) { }
        /// <summary>
        /// ReadMessage_rsoz decodes the reply into a (string, ObjectPath) pair. The index is sent
        /// as an int32 with no local range check, so the remote side decides whether it is valid.
        /// </summary>
        public Task<(string, ObjectPath)> GetSelectedChildAsync(int selectedChildIndex)
        {
            return Connection.CallMethodAsync(CreateGetSelectedChildMessage(selectedChildIndex), (Message m, object s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateGetSelectedChildMessage(int selectedChildIndex)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "i", member: "GetSelectedChild");
                writer_.WriteInt32(selectedChildIndex);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Returns the remote boolean result. This object is passed as state, so the reader lambda
        /// needs no capture.
        /// </summary>
        public Task<bool> SelectChildAsync(int childIndex)
        {
            return Connection.CallMethodAsync(CreateSelectChildMessage(childIndex), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateSelectChildMessage(int childIndex)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "i", member: "SelectChild");
                writer_.WriteInt32(childIndex);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Sends one int32 under member DeselectSelectedChild. DeselectChildAsync below sends the
        /// same shape under another member, so the two differ only in which remote method runs.
        /// </summary>
        public Task<bool> DeselectSelectedChildAsync(int selectedChildIndex)
        {
            return Connection.CallMethodAsync(CreateDeselectSelectedChildMessage(selectedChildIndex), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateDeselectSelectedChildMessage(int selectedChildIndex)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "i", member: "DeselectSelectedChild");
                writer_.WriteInt32(selectedChildIndex);
                return writer_.CreateMessage();
            }
        }
        public Task<bool> IsChildSelectedAsync(int childIndex)
        {
            return Connection.CallMethodAsync(CreateIsChildSelectedMessage(childIndex), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateIsChildSelectedMessage(int childIndex)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "i", member: "IsChildSelected");
                writer_.WriteInt32(childIndex);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Calls without arguments write no signature in the header. The remote boolean comes back
        /// through ReadMessage_b.
        /// </summary>
        public Task<bool> SelectAllAsync()
        {
            return Connection.CallMethodAsync(CreateSelectAllMessage(), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateSelectAllMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "SelectAll");
                return writer_.CreateMessage();
            }
        }
        public Task<bool> ClearSelectionAsync()
        {
            return Connection.CallMethodAsync(CreateClearSelectionMessage(), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateClearSelectionMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "ClearSelection");
                return writer_.CreateMessage();
            }
        }
        public Task<bool> DeselectChildAsync(int childIndex)
        {
            return Connection.CallMethodAsync(CreateDeselectChildMessage(childIndex), (Message m, object s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateDeselectChildMessage(int childIndex)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "i", member: "DeselectChild");
                writer_.WriteInt32(childIndex);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Writes the property through Properties.Set. The task carries no value, only completion
        /// or a D-Bus error.
        /// </summary>
        public Task SetNSelectedChildrenAsync(int value)
               => Connection.CallMethodAsync(CreateSetNSelectedChildrenMessage(value));
        /// <summary>
        /// ReadMessage_v_i unwraps the variant returned by Properties Get as an int32.
        /// </summary>
        public Task<int> GetNSelectedChildrenAsync()
               => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedChildren"), (Message m, object s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s), this);
        public Task<SelectionProperties> GetPropertiesAsync()
               => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object s) => ReadMessage_a_dict_sv_Selection_SelectionProperties(m, (AccessibilityBaseObject)s), this);
        /// <summary>
        /// Each change signal is decoded by ReadMessage_PropertyChanges_SelectionProperties before
        /// the handler sees it. emitOnCapturedContext and flags are passed through unchanged.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception, PropertyChanges<SelectionProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
               => WatchPropertiesChangedAsync(Interface, (Message m, object s) => ReadMessage_PropertyChanges_SelectionProperties(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
        private MessageBuffer CreateSetNSelectedChildrenMessage(int value)
        {
            using var writer_ = Connection.GetMessageWriter();
            // The body is interface name, property name and variant, which matches signature
            // "ssv".
            writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", signature: "ssv", member: "Set");
            writer_.WriteString(Interface);
            writer_.WriteString("NSelectedChildren");
            // The variant's inner signature "i" must match the WriteInt32 below, so that the
            // remote side decodes an int32.
            writer_.WriteSignature("i");
            writer_.WriteInt32(value);
            return writer_.CreateMessage();
        }
        internal static SelectionProperties ReadMessage_a_dict_sv_Selection_SelectionProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }
        internal static PropertyChanges<SelectionProperties> ReadMessage_PropertyChanges_SelectionProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // This field is read only to move past the interface name to the changed-properties
            // array.
            reader.ReadString(); // discard interface-name
            List<string> changedList = new List<string>();
            // Arguments run left to right. ReadProperties consumes the changed entries and fills
            // changedList before ReadInvalidates reads the invalidated names and before
            // changedList is copied to an array.
            return new PropertyChanges<SelectionProperties>(ReadProperties(ref reader, changedList), ReadInvalidates(ref reader), changedList.ToArray());
        }
        internal static string[] ReadInvalidates(ref Reader reader)
        {
            // Stays null until an entry appears, so an empty array returns Array.Empty. Names
            // other than NSelectedChildren are read and dropped: ["NSelectedChildren", "X"] gives
            // ["NSelectedChildren"].
            List<string> invalidatedList = null;
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(headersEnd))
            {
                invalidatedList ??= new List<string>();
                switch (reader.ReadString())
                {
                    case "NSelectedChildren":
                        invalidatedList.Add("NSelectedChildren");
                        break;
                }
            }
            return invalidatedList?.ToArray() ?? System.Array.Empty<string>();
        }
        /// <summary>
        /// Each entry is a name followed by a variant. NSelectedChildren is read after its "i"
        /// signature is confirmed. Any other name has its variant skipped, so later entries stay
        /// aligned. A repeated name overwrites the value and is added to changedList again.
        /// changedList is null for GetAll replies.
        /// </summary>
        private static SelectionProperties ReadProperties(ref Reader reader, List<string> changedList = null)
        {
            var properties = new SelectionProperties();
            var headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                var property = reader.ReadString();
                switch (property)
                {
                    case "NSelectedChildren":
                        reader.ReadSignature("i");
                        properties.NSelectedChildren = reader.ReadInt32();
                        changedList?.Add("NSelectedChildren");
                        break;
                    default:
                        reader.ReadVariantValue();
                        break;
                }
            }
            return properties;
        }
    }
}
