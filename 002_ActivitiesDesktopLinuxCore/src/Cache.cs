/*
 * Wraps the AT-SPI Cache interface over D-Bus. GetItemsAsync fetches a snapshot of
 * accessible-object descriptions in one call, and the two watchers subscribe to the AddAccessible
 * and RemoveAccessible signals from Service.Destination at this object's Path. Together they let a
 * caller load the current set and then follow incremental changes.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Cache : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Cache";
        public Cache(AccessibilityBusConnection service, ObjectPath path) : base (service, path)
        {}

        /// <summary>
        /// Each returned item pairs (bus name, object path) references for app, parent and the
        /// object itself with index, child count, interfaces, name and a role/state tuple.
        /// </summary>
        public Task<((string bus_name, ObjectPath path) app, (string bus_name, ObjectPath path) parent, (string bus_name, ObjectPath path) reference, int index_in_parent, int child_count, string[] @interfaces, string name, (uint role_id, string name, uint[] state_set) role_name_description_set)[]> GetItemsAsync ()
        {
			return Connection.CallMethodAsync(CreateGetItemsMessage(), (Message m, object? s) => ReadMessage_arrsozrsozrsoziiassusauz(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Each AddAccessible signal delivers one item with the same shape as a GetItemsAsync
        /// element.
        /// </summary>
        public ValueTask<IDisposable> WatchAddAccessibleAsync(Action<Exception?, ((string bus_name, ObjectPath path) app, (string bus_name, ObjectPath path) parent, (string bus_name, ObjectPath path) reference, int index_in_parent, int child_count, string[] @interfaces, string name, (uint role_id, string name, uint[] state_set) role_name_description_set)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "AddAccessible", (Message m, object? s) => ReadMessage_rrsozrsozrsoziiassusauz(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// RemoveAccessible carries only the (bus name, object path) reference of the object being
        /// removed.
        /// </summary>
        public ValueTask<IDisposable> WatchRemoveAccessibleAsync(Action<Exception?, (string bus_name, ObjectPath path)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "RemoveAccessible", (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// GetItems takes no arguments, so the header has a null signature and no body is written.
        /// </summary>
        private MessageBuffer CreateGetItemsMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: null,
                member: "GetItems");
            return writer.CreateMessage();
        }
    }
}
