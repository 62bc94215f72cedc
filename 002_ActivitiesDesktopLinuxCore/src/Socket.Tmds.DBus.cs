/*
 * Exposes the AT-SPI Socket D-Bus interface at one object path as async calls. Each call builds a
 * method-call message in a local function, using the connection's writer and the service's
 * destination, then passes it to the connection. Embed and the Available signal both decode a
 * (string, ObjectPath) pair with ReadMessage_rsoz.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Socket : AccessibilityBaseObject
    {
        /// <summary>
        /// Interface name written into every method-call header and used to match the Available
        /// signal.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Socket";
        public Socket(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
        public Task<(string, ObjectPath)> EmbedAsync((string, ObjectPath) plug)
        {
            // ReadMessage_rsoz decodes the reply into the returned pair; this is passed as the
            // state argument and cast back to AccessibilityBaseObject inside the reader.
            return Connection.CallMethodAsync(CreateEmbedMessage(plug), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateEmbedMessage((string, ObjectPath) plug)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "(so)",
                    member: "Embed");
                // The body must match the "(so)" signature in the header: WriteType_rsoz writes
                // the plug as a struct of a string and an object path.
                AccessibilityBaseObject.WriteType_rsoz(ref writer, plug);
                return writer.CreateMessage();
            }
        }
        public Task EmbeddedAsync(string path)
        {
            // Only completion is exposed; no reply value is read.
            return Connection.CallMethodAsync(CreateEmbeddedMessage(path));
            MessageBuffer CreateEmbeddedMessage(string path)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "s",
                    member: "Embedded");
                writer.WriteString(path);
                return writer.CreateMessage();
            }
        }
        public Task UnembedAsync((string, ObjectPath) plug)
        {
            return Connection.CallMethodAsync(CreateUnembedMessage(plug));
            MessageBuffer CreateUnembedMessage((string, ObjectPath) plug)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "(so)",
                    member: "Unembed");
                AccessibilityBaseObject.WriteType_rsoz(ref writer, plug);
                return writer.CreateMessage();
            }
        }
        /// <summary>
        /// The handler receives either an exception or the pair decoded from an Available signal.
        /// </summary>
        public ValueTask<IDisposable> WatchAvailableAsync(Action<Exception?, (string, ObjectPath)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => this.WatchSignalAsync(Service.Destination, Interface, Path, "Available", (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);
    }
}
