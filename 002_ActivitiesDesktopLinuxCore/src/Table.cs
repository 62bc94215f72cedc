/*
 * Client-side proxy for the AT-SPI Table interface of one accessible object, speaking D-Bus
 * through Tmds.DBus.Protocol. Each method call builds its request in a local function and hands it
 * to the shared Connection. The reply is decoded with a reader helper from
 * AccessibilityBaseObject, and the Table instance travels along as the state argument. Property
 * writes go through the standard org.freedesktop.DBus.Properties Set call, and reads go through
 * Get and GetAll. Change signals are parsed by the same ReadProperties routine that decodes
 * GetAll, plus a second pass for invalidated names.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tmds;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Keeps no state of its own; every request is addressed with the Service and Path handed to
    /// the base constructor.
    /// </summary>
    internal class Table : AccessibilityBaseObject
    {
        /// <summary>
        /// Used as the interface name for property Set, Get, GetAll and change watching. The method
        /// calls below spell the same name out as a literal, so renaming it means changing both
        /// places.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Table";
        /// <summary>
        /// Binds the proxy to one object path on the given bus connection; no message is sent here.
        /// </summary>
        public Table(AccessibilityBusConnection service, ObjectPath path)
            : base(service, path)
        {}
        /// <summary>
        /// The reply is read as a string and an object path, which together identify the accessible
        /// found in the given cell.
        /// </summary>
        public Task<(string, ObjectPath)> GetAccessibleAtAsync(int row, int column)
        {
            // The message is fully built before CallMethodAsync runs. The reply lambda captures
            // nothing and gets this instance back through the state argument s, which is why the
            // cast to Table sees the object passed as the last argument.
            return Connection.CallMethodAsync(CreateGetAccessibleAtMessage((row, column)), (Message m, object? s) => ReadMessage_rsoz(m, (Table)s!), this);
            MessageBuffer CreateGetAccessibleAtMessage((int row, int column) i)
            {
                // The writer comes from the connection, and CreateMessage turns what was written
                // into the outgoing buffer.
                var writer = Connection.GetMessageWriter();
                // Destination and path come from the base object. The signature "ii" declares the
                // body as two 32-bit integers and must match the writes that follow.
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetAccessibleAt",
                    signature: "ii",
                    flags: MessageFlags.None);
                // Row is written before column to match the declared signature, so a call with row
                // 2 and column 3 sends the body 2, 3.
                writer.WriteInt32(i.row);
                writer.WriteInt32(i.column);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Maps a row and column to a single cell index; GetRowAtIndexAsync and
        /// GetColumnAtIndexAsync take an index and go the other way.
        /// </summary>
        public Task<int> GetIndexAtAsync(int row, int column)
        {
            // The reply body is read as a single 32-bit integer.
            return Connection.CallMethodAsync(CreateGetIndexAtMessage((row, column)), (Message m, object? s) => ReadMessage_i(m, (Table)s!), this);
            MessageBuffer CreateGetIndexAtMessage((int row, int column) i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetIndexAt",
                    signature: "ii",
                    flags: MessageFlags.None);
                // Same row-then-column order as GetAccessibleAt. Both values are plain integers,
                // so swapping these writes would still be accepted but would query the transposed
                // cell.
                writer.WriteInt32(i.row);
                writer.WriteInt32(i.column);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Sends one integer index and reads back one integer row.
        /// </summary>
        public Task<int> GetRowAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateGetRowAtIndexMessage(index), (Message m, object? s) => ReadMessage_i(m, (Table)s!), this);
            MessageBuffer CreateGetRowAtIndexMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetRowAtIndex",
                    signature: "i",
                    flags: MessageFlags.None);
                // The body holds only the index, matching signature "i".
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Counterpart of GetRowAtIndexAsync that reads back the column for a cell index instead of
        /// the row.
        /// </summary>
        public Task<int> GetColumnAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateGetColumnAtIndexMessage(index), (Message m, object? s) => ReadMessage_i(m, (Table)s!), this);
            MessageBuffer CreateGetColumnAtIndexMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetColumnAtIndex",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// The reply body is read as a single string.
        /// </summary>
        public Task<string> GetRowDescriptionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateGetRowDescriptionMessage(row), (Message m, object? s) => ReadMessage_s(m, (Table)s!), this);
            MessageBuffer CreateGetRowDescriptionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetRowDescription",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Same request shape as GetRowDescriptionAsync, with the column number as the only
        /// argument.
        /// </summary>
        public Task<string> GetColumnDescriptionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateGetColumnDescriptionMessage(column), (Message m, object? s) => ReadMessage_s(m, (Table)s!), this);
            MessageBuffer CreateGetColumnDescriptionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetColumnDescription",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Sends the cell's row and column and reads one integer back. GetColumnExtentAtAsync
        /// builds an identical body under a different member name.
        /// </summary>
        public Task<int> GetRowExtentAtAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateGetRowExtentAtMessage((row, column)), (Message m, object? s) => ReadMessage_i(m, (Table)s!), this);
            MessageBuffer CreateGetRowExtentAtMessage((int row, int column) i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetRowExtentAt",
                    signature: "ii",
                    flags: MessageFlags.None);
                writer.WriteInt32(i.row);
                writer.WriteInt32(i.column);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Only the member name differs from GetRowExtentAtAsync; the arguments and reply type are
        /// the same.
        /// </summary>
        public Task<int> GetColumnExtentAtAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateGetColumnExtentAtMessage((row, column)), (Message m, object? s) => ReadMessage_i(m, (Table)s!), this);
            MessageBuffer CreateGetColumnExtentAtMessage((int row, int column) i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetColumnExtentAt",
                    signature: "ii",
                    flags: MessageFlags.None);
                writer.WriteInt32(i.row);
                writer.WriteInt32(i.column);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// The reply is decoded like GetAccessibleAtAsync, as a string and object-path pair.
        /// </summary>
        public Task<(string, ObjectPath)> GetRowHeaderAsync(int row)
        {
            return Connection.CallMethodAsync(CreateGetRowHeaderMessage(row), (Message m, object? s) => ReadMessage_rsoz(m, (Table)s!), this);
            MessageBuffer CreateGetRowHeaderMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetRowHeader",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Mirrors GetRowHeaderAsync with the column number as the argument.
        /// </summary>
        public Task<(string, ObjectPath)> GetColumnHeaderAsync(int column)
        {
            return Connection.CallMethodAsync(CreateGetColumnHeaderMessage(column), (Message m, object? s) => ReadMessage_rsoz(m, (Table)s!), this);
            MessageBuffer CreateGetColumnHeaderMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetColumnHeader",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Takes no arguments and reads back an integer array, which may be empty.
        /// </summary>
        public Task<int[]> GetSelectedRowsAsync()
        {
            return Connection.CallMethodAsync(CreateGetSelectedRowsMessage(), (Message m, object? s) => ReadMessage_ai(m, (Table)s!), this);
            MessageBuffer CreateGetSelectedRowsMessage()
            {
                var writer = Connection.GetMessageWriter();
                // A null signature means the call carries no body, so nothing is written between
                // the header and CreateMessage.
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetSelectedRows",
                    signature: null,
                    flags: MessageFlags.None);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Same as GetSelectedRowsAsync, but asks about columns.
        /// </summary>
        public Task<int[]> GetSelectedColumnsAsync()
        {
            return Connection.CallMethodAsync(CreateGetSelectedColumnsMessage(), (Message m, object? s) => ReadMessage_ai(m, (Table)s!), this);
            MessageBuffer CreateGetSelectedColumnsMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetSelectedColumns",
                    signature: null,
                    flags: MessageFlags.None);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// The reply is decoded as a single boolean.
        /// </summary>
        public Task<bool> IsRowSelectedAsync(int row)
        {
            return Connection.CallMethodAsync(CreateIsRowSelectedMessage(row), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateIsRowSelectedMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "IsRowSelected",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Same request shape as IsRowSelectedAsync, with the column number as the argument.
        /// </summary>
        public Task<bool> IsColumnSelectedAsync(int column)
        {
            return Connection.CallMethodAsync(CreateIsColumnSelectedMessage(column), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateIsColumnSelectedMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "IsColumnSelected",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Unlike the row and column checks above, this call sends both coordinates, row first.
        /// </summary>
        public Task<bool> IsSelectedAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateIsSelectedMessage((row, column)), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateIsSelectedMessage((int row, int column) i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "IsSelected",
                    signature: "ii",
                    flags: MessageFlags.None);
                writer.WriteInt32(i.row);
                writer.WriteInt32(i.column);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Asks the remote object to change its selection. The returned boolean is whatever the
        /// remote side replies, decoded like the IsSelected queries.
        /// </summary>
        public Task<bool> AddRowSelectionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateAddRowSelectionMessage(row), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateAddRowSelectionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "AddRowSelection",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Column counterpart of AddRowSelectionAsync with the same single-integer body and boolean
        /// reply.
        /// </summary>
        public Task<bool> AddColumnSelectionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateAddColumnSelectionMessage(column), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateAddColumnSelectionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "AddColumnSelection",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Removal counterpart of AddRowSelectionAsync, with the same body and reply shape.
        /// </summary>
        public Task<bool> RemoveRowSelectionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateRemoveRowSelectionMessage(row), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateRemoveRowSelectionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "RemoveRowSelection",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Column counterpart of RemoveRowSelectionAsync.
        /// </summary>
        public Task<bool> RemoveColumnSelectionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateRemoveColumnSelectionMessage(column), (Message m, object? s) => ReadMessage_b(m, (Table)s!), this);
            MessageBuffer CreateRemoveColumnSelectionMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "RemoveColumnSelection",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Sends one cell index and decodes the reply into a six-field tuple. The field order is
        /// the order in which the reader helper returns them.
        /// </summary>
        public Task<(bool, int, int, int, int, bool)> GetRowColumnExtentsAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateGetRowColumnExtentsAtIndexMessage(index), (Message m, object? s) => ReadMessage_biiiib(m, (Table)s!), this);
            MessageBuffer CreateGetRowColumnExtentsAtIndexMessage(int i)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.a11y.atspi.Table",
                    member: "GetRowColumnExtentsAtIndex",
                    signature: "i",
                    flags: MessageFlags.None);
                writer.WriteInt32(i);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Writes a property through org.freedesktop.DBus.Properties.Set. No reply body is decoded,
        /// so the task only reports whether the call completed or failed.
        /// </summary>
        public Task SetNRowsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetNRowsMessage(value));
            MessageBuffer CreateSetNRowsMessage(int value)
            {
                var writer = Connection.GetMessageWriter();
                // Properties.Set takes "ssv": the interface name, the property name, then the
                // value wrapped in a variant.
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                // The first string names the Table interface, so the remote side knows which
                // interface's property is meant.
                writer.WriteString(Interface);
                writer.WriteString("NRows");
                // A variant is written as its own type signature followed by the value, so "i"
                // here must agree with the WriteInt32 below.
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Same Set call as SetNRowsAsync, aimed at the NColumns property.
        /// </summary>
        public Task SetNColumnsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetNColumnsMessage(value));
            MessageBuffer CreateSetNColumnsMessage(int value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                writer.WriteString(Interface);
                writer.WriteString("NColumns");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Sets the Caption property, whose value is a string and object-path pair rather than an
        /// integer.
        /// </summary>
        public Task SetCaptionAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateSetCaptionMessage(value));
            MessageBuffer CreateSetCaptionMessage((string, ObjectPath) value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                writer.WriteString(Interface);
                writer.WriteString("Caption");
                // The variant's signature "(so)" declares a struct of a string and an object path,
                // and WriteType_rsoz must write exactly that.
                writer.WriteSignature("(so)");
                AccessibilityBaseObject.WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Same as SetCaptionAsync but names the Summary property.
        /// </summary>
        public Task SetSummaryAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateSetSummaryMessage(value));
            MessageBuffer CreateSetSummaryMessage((string, ObjectPath) value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                writer.WriteString(Interface);
                writer.WriteString("Summary");
                writer.WriteSignature("(so)");
                AccessibilityBaseObject.WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Integer property write built the same way as SetNRowsAsync.
        /// </summary>
        public Task SetNSelectedRowsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetNSelectedRowsMessage(value));
            MessageBuffer CreateSetNSelectedRowsMessage(int value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                writer.WriteString(Interface);
                writer.WriteString("NSelectedRows");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Integer property write built the same way as SetNRowsAsync, for NSelectedColumns.
        /// </summary>
        public Task SetNSelectedColumnsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetNSelectedColumnsMessage(value));
            MessageBuffer CreateSetNSelectedColumnsMessage(int value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    member: "Set",
                    signature: "ssv",
                    flags: MessageFlags.None);
                writer.WriteString(Interface);
                writer.WriteString("NSelectedColumns");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// Reads one property with a Get request from the base CreateGetPropertyMessage. The reply
        /// is a variant, which the reader helper unwraps to an int.
        /// </summary>
        public Task<int> GetNRowsAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NRows"), (Message m, object? s) => ReadMessage_v_i(m, (Table)s!), this);
        public Task<int> GetNColumnsAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NColumns"), (Message m, object? s) => ReadMessage_v_i(m, (Table)s!), this);
        /// <summary>
        /// Like GetNRowsAsync, but the variant is unwrapped to a string and object-path pair.
        /// </summary>
        public Task<(string, ObjectPath)> GetCaptionAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Caption"), (Message m, object? s) => ReadMessage_v_rsoz(m, (Table)s!), this);
        public Task<(string, ObjectPath)> GetSummaryAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Summary"), (Message m, object? s) => ReadMessage_v_rsoz(m, (Table)s!), this);
        public Task<int> GetNSelectedRowsAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedRows"), (Message m, object? s) => ReadMessage_v_i(m, (Table)s!), this);
        public Task<int> GetNSelectedColumnsAsync() => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedColumns"), (Message m, object? s) => ReadMessage_v_i(m, (Table)s!), this);
        /// <summary>
        /// Fetches all Table properties in one GetAll round trip and parses the reply with
        /// ReadProperties. Any property the remote side leaves out keeps its TableProperties
        /// default.
        /// </summary>
        public Task<TableProperties> GetPropertiesAsync() =>
            Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface),
                (Message m, object? s) => ReadMessage_TableProperties(m, (Table)s!), this);
        /// <summary>
        /// Passes this interface's name and the change-signal decoder to the base watcher. Each
        /// change message is turned into PropertyChanges by
        /// ReadMessage_PropertyChanges_TableProperties before it reaches handler.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<TableProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => base.WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessage_PropertyChanges_TableProperties(m, (Table)s!), handler, emitOnCapturedContext, flags);
        /// <summary>
        /// Parses a D-Bus dictionary that maps property names to variants into a new
        /// TableProperties. For each entry the name is read first and then its variant. Known names
        /// check the variant signature and read the value, while unknown names have their variant
        /// skipped so the reader stays aligned for the next entry. When changedList is supplied,
        /// each known name is appended, which is how change signals report which fields were
        /// actually set.
        /// </summary>
        static TableProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            var props = new TableProperties();
            // headerEndPosition marks the end of the dictionary and HasNext stops there, so an
            // empty dictionary yields a TableProperties with nothing set.
            var headerEndPosition = reader.ReadArrayStart(DBusType.Struct);

            while (reader.HasNext(headerEndPosition))
            {
                switch (reader.ReadString())
                {
                    case "NRows":
                        // Consumes the variant's signature, expected to be "i", before the value
                        // itself is read.
                        reader.ReadSignature("i");
                        props.NRows = reader.ReadInt32();
                        // Recorded only when parsing a change signal; the GetAll path passes no
                        // list.
                        if (changedList is not null) changedList.Add("NRows");
                        break;
                    case "NColumns":
                        reader.ReadSignature("i");
                        props.NColumns = reader.ReadInt32();
                        if (changedList is not null) changedList.Add("NColumns");
                        break;
                    case "Caption":
                        // Caption and Summary carry "(so)" variants and are decoded by the shared
                        // base helper.
                        reader.ReadSignature("(so)");
                        props.Caption = AccessibilityBaseObject.ReadType_rsoz(ref reader);
                        if (changedList is not null) changedList.Add("Caption");
                        break;
                    case "Summary":
                        reader.ReadSignature("(so)");
                        props.Summary = AccessibilityBaseObject.ReadType_rsoz(ref reader);
                        if (changedList is not null) changedList.Add("Summary");
                        break;
                    case "NSelectedRows":
                        reader.ReadSignature("i");
                        props.NSelectedRows = reader.ReadInt32();
                        if (changedList is not null) changedList.Add("NSelectedRows");
                        break;
                    case "NSelectedColumns":
                        reader.ReadSignature("i");
                        props.NSelectedColumns = reader.ReadInt32();
                        if (changedList is not null) changedList.Add("NSelectedColumns");
                        break;
                    // Any other property name is discarded, but its variant value must still be
                    // read past, or the next entry's name would be read from the wrong position.
                    default:
                        reader.ReadVariantValue();
                        break;
                }
            }
            return props;
        }
        /// <summary>
        /// For a GetAll reply the body is the property dictionary itself, so the reader goes
        /// straight to ReadProperties.
        /// </summary>
        internal static TableProperties ReadMessage_TableProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }
        /// <summary>
        /// Decodes a PropertiesChanged signal, whose body holds the interface name, the dictionary
        /// of changed values and the array of invalidated names, in that order. The reads below
        /// must follow that layout.
        /// </summary>
        internal static PropertyChanges<TableProperties> ReadMessage_PropertyChanges_TableProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The interface name comes first in the body and has to be read to reach the
            // dictionary.
            var iface = reader.ReadString();
            var changedList = new List<string>();
            // C# evaluates arguments left to right, so ReadProperties fills changedList and moves
            // the reader past the dictionary before ToArray runs and the invalidated array is
            // read. For example, a signal that sets NRows to 5 and invalidates Caption yields
            // NRows 5, changed ["NRows"] and invalidated ["Caption"].
            return new PropertyChanges<TableProperties>(ReadProperties(ref reader, changedList: changedList), changedList.ToArray(), ReadInvalidatedProperties(ref reader));
        }
        /// <summary>
        /// Reads the array of invalidated property names and keeps only the six names this
        /// interface defines.
        /// </summary>
        internal static string[] ReadInvalidatedProperties(ref Reader reader)
        {
            // The list is created only when the first entry appears, so an empty array allocates
            // nothing.
            List<string>? invalidatedList = null;
            var headerEndPosition = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(headerEndPosition))
            {
                if (invalidatedList is null) invalidatedList = new List<string>();
                // A name that matches no case falls through without being added.
                switch (reader.ReadString())
                {
                    case "NRows":
                        invalidatedList.Add("NRows");
                        break;
                    case "NColumns":
                        invalidatedList.Add("NColumns");
                        break;
                    case "Caption":
                        invalidatedList.Add("Caption");
                        break;
                    case "Summary":
                        invalidatedList.Add("Summary");
                        break;
                    case "NSelectedRows":
                        invalidatedList.Add("NSelectedRows");
                        break;
                    case "NSelectedColumns":
                        invalidatedList.Add("NSelectedColumns");
                        break;
                }
            }
            // A null list means the array had no entries, so the shared empty array is returned
            // instead.
            return invalidatedList?.ToArray() ?? Array.Empty<string>();
        }
    }
}
