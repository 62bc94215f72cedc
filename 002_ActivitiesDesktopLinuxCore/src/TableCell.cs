/*
 * Implements a client proxy for the AT-SPI TableCell D-Bus interface using Tmds.DBus.Protocol.
 * Each call is built by a private Create...Message method, which writes a method-call header
 * addressed to Service.Destination and Path. The message is then passed to
 * Connection.CallMethodAsync together with a reader delegate, with this instance as the state.
 * Setters go through org.freedesktop.DBus.Properties.Set with a variant value. Getters build their
 * request with CreateGetPropertyMessage or CreateGetAllPropertiesMessage. ReadProperties decodes a
 * property dictionary into a TableCellProperties record, and ReadInvalidated decodes the
 * invalidated-names list of a change signal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Snapshot of the cell's properties. ReadProperties assigns only the keys present in a reply,
    /// so any property the reply omits keeps its default: 0, (0, 0), or (null, default) for Table.
    /// </summary>
    record TableCellProperties
    {
        public int ColumnSpan { get; set; }
        public (int X, int Y) Position { get; set; }
        public int RowSpan { get; set; }
        /// <summary>
        /// Bus name and object path of another object, matching the D-Bus "(so)" struct read and
        /// written for the Table property.
        /// </summary>
        public (string bus, ObjectPath path) Table { get; set; }
    }

    class TableCell : AccessibilityBaseObject
    {
        /// <summary>
        /// Used as the interface in method-call headers and as the interface-name argument of
        /// property Set, Get and GetAll requests.
        /// </summary>
        public const string Interface = "org.a11y.atspi.TableCell";

        public TableCell(AccessibilityBusConnection service, ObjectPath path)
            : base(service, path)
        { }

        /// <summary>
        /// The method takes no arguments, so the signature stays default and no body is written
        /// before CreateMessage.
        /// </summary>
        private MessageBuffer CreateGetRowColumnSpanMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: default,
                member: "GetRowColumnSpan");
            return writer.CreateMessage();
        }

        /// <summary>
        /// The lambda captures nothing; it gets the proxy back by casting the state argument, which
        /// is this. The reply is decoded by ReadMessage_biiii into the five-field tuple.
        /// </summary>
        public Task<(bool success, int columnIndex, int rowIndex, int columnSpan, int rowSpan)> GetRowColumnSpanAsync()
        {
            return Connection.CallMethodAsync(CreateGetRowColumnSpanMessage(), (m, s) => ReadMessage_biiii(m, (TableCell)s!), this);

        }
        private MessageBuffer CreateGetColumnHeaderCellsMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: default,
                member: "GetColumnHeaderCells");
            return writer.CreateMessage();
        }

        /// <summary>
        /// The reply is decoded by ReadMessage_arsoz into one (bus name, path) pair per array
        /// element. GetRowHeaderCellsAsync reuses the same reader.
        /// </summary>
        public Task<(string busName, ObjectPath path)[]> GetColumnHeaderCellsAsync()
        {
            return Connection.CallMethodAsync(CreateGetColumnHeaderCellsMessage(), (m, s) => ReadMessage_arsoz(m, (TableCell)s!), this);

        }
        private MessageBuffer CreateGetRowHeaderCellsMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: default,
                member: "GetRowHeaderCells");
            return writer.CreateMessage();
        }

        public Task<(string busName, ObjectPath path)[]> GetRowHeaderCellsAsync()
        {
            return Connection.CallMethodAsync(CreateGetRowHeaderCellsMessage(), (m, s) => ReadMessage_arsoz(m, (TableCell)s!), this);

        }
        /// <summary>
        /// Properties.Set body "ssv": the interface name, the property name, then a variant made of
        /// its signature "i" followed by the Int32. The written signature must describe exactly the
        /// bytes that follow it.
        /// </summary>
        private MessageBuffer CreateSetColumnSpanMessage(int value)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("ColumnSpan");
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Only the call's completion is awaited; no reply body is read.
        /// </summary>
        public Task SetColumnSpanAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetColumnSpanMessage(value));
        }

        /// <summary>
        /// Same Set layout as ColumnSpan, but the variant is the struct "(ii)": X is written first,
        /// then Y, by WriteType_riiz.
        /// </summary>
        private MessageBuffer CreateSetPositionMessage((int X, int Y) value)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("Position");
            writer.WriteSignature("(ii)");
            WriteType_riiz(ref writer, value);
            return writer.CreateMessage();
        }

        public Task SetPositionAsync((int X, int Y) value)
        {
            return Connection.CallMethodAsync(CreateSetPositionMessage(value));
        }

        private MessageBuffer CreateSetRowSpanMessage(int value)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("RowSpan");
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }

        public Task SetRowSpanAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetRowSpanMessage(value));
        }

        /// <summary>
        /// Same Set layout; the variant is "(so)", with the bus name string first and the object
        /// path second, written by WriteType_rsoz.
        /// </summary>
        private MessageBuffer CreateSetTableMessage((string bus, ObjectPath path) value)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("Table");
            writer.WriteSignature("(so)");
            WriteType_rsoz(ref writer, value);
            return writer.CreateMessage();
        }

        public Task SetTableAsync((string bus, ObjectPath path) value)
        {
            return Connection.CallMethodAsync(CreateSetTableMessage(value));
        }

        /// <summary>
        /// The reply value arrives inside a variant, and ReadMessage_v_i unwraps it to an int.
        /// RowSpan uses the same reader.
        /// </summary>
        public Task<int> GetColumnSpanAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ColumnSpan"), (m, s) => ReadMessage_v_i(m, (TableCell)s!), this);
        }

        public Task<(int X, int Y)> GetPositionAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Position"), (m, s) => ReadMessage_v_riiz(m, (TableCell)s!), this);
        }

        public Task<int> GetRowSpanAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "RowSpan"), (m, s) => ReadMessage_v_i(m, (TableCell)s!), this);
        }

        public Task<(string bus, ObjectPath path)> GetTableAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Table"), (m, s) => ReadMessage_v_rsoz(m, (TableCell)s!), this);
        }

        /// <summary>
        /// Fetches all four properties in one round trip. ReadMessage hands the reply body to
        /// ReadProperties, which skips unknown keys.
        /// </summary>
        public Task<TableCellProperties> GetPropertiesAsync() =>
            Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => TableCell.ReadMessage(m, (TableCell)s!), this);
        /// <summary>
        /// Each signal for this interface is decoded by ReadPropertyChanges before the handler
        /// runs. Dispose the returned IDisposable to stop watching.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<TableCellProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => base.WatchPropertiesChangedAsync(Interface, (Message message, object? state) => TableCell.ReadPropertyChanges(message, (TableCell)state!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Reads an a{sv} array in which each entry is a key followed by a variant. For known keys,
        /// the variant's signature is consumed and then the typed value is read. If changedList is
        /// given, each decoded key is appended in arrival order; a duplicate key overwrites the
        /// earlier value and is listed twice.
        /// </summary>
        static TableCellProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            TableCellProperties properties = new();
            // Dictionary entries are aligned like structs, which is why the array start is read
            // with DBusType.Struct.
            var headers = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headers))
            {
                string key = reader.ReadString();
                switch (key)
                {
                    case "ColumnSpan":
                        reader.ReadSignature("i");
                        properties.ColumnSpan = reader.ReadInt32();
                        changedList?.Add("ColumnSpan");
                        break;
                    case "Position":
                        reader.ReadSignature("(ii)");
                        properties.Position = ReadType_riiz(ref reader);
                        changedList?.Add("Position");
                        break;
                    case "RowSpan":
                        reader.ReadSignature("i");
                        properties.RowSpan = reader.ReadInt32();
                        changedList?.Add("RowSpan");
                        break;
                    case "Table":
                        reader.ReadSignature("(so)");
                        properties.Table = ReadType_rsoz(ref reader);
                        changedList?.Add("Table");
                        break;
                    default:
                        // An unknown key's variant must still be consumed so that the reader lands
                        // on the next entry's key.
                        reader.ReadVariantValue();
                        break;
                }
            }
            return properties;
        }

        /// <summary>
        /// The second parameter is unused; it only gives the method the shape the reader delegate
        /// expects.
        /// </summary>
        static internal TableCellProperties ReadMessage(Message message, TableCell _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        /// <summary>
        /// The signal body is (interface name, changed a{sv}, invalidated as). The reads must
        /// follow that order, so the interface name is read and discarded first.
        /// </summary>
        static internal PropertyChanges<TableCellProperties> ReadPropertyChanges(Message message, TableCell _)
        {
            var reader = message.GetBodyReader();
            reader.ReadString(); // Interface
            List<string> valueChanged = new();
            TableCellProperties properties = ReadProperties(ref reader, valueChanged);
            string[] invalidated = ReadInvalidated(ref reader);
            return new(properties, valueChanged.ToArray(), invalidated);
        }

        /// <summary>
        /// Keeps only the four known property names and drops any others. For example, ["RowSpan",
        /// "Foo"] yields ["RowSpan"].
        /// </summary>
        static internal string[] ReadInvalidated(ref Reader reader)
        {
            List<string>? invalidated = null;
            var headers = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(headers))
            {
                // The list is created on the first element, so an empty array allocates nothing.
                invalidated ??= new();
                string property = reader.ReadString();
                switch (property)
                {
                    case "ColumnSpan":
                        invalidated.Add("ColumnSpan");
                        break;
                    case "Position":
                        invalidated.Add("Position");
                        break;
                    case "RowSpan":
                        invalidated.Add("RowSpan");
                        break;
                    case "Table":
                        invalidated.Add("Table");
                        break;
                }
            }
            // An empty array on the wire returns Array.Empty. An array holding only unknown names
            // returns a new empty array.
            return invalidated?.ToArray() ?? Array.Empty<string>();
        }
    }
}
