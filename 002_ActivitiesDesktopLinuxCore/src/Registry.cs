/*
 * Wraps the accessibility Registry interface of one remote object. Three methods build method
 * calls for Service.Destination and Path and send them through Connection.CallMethodAsync. Two
 * watch methods subscribe to the registry's listener signals. Only GetRegisteredEvents expects
 * reply data, which is decoded as an array of string pairs.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Registry : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Registry";
        public Registry(AccessibilityBusConnection service, ObjectPath path) : base(service, path) { }
        /// <summary>
        /// Signature "sass" stands for the event string, the properties string array and the bus
        /// name, written below in that order. The local function reads the outer parameters
        /// directly.
        /// </summary>
        public Task RegisterEventAsync(string @event, string[] properties, string appBusName)
        {
            return Connection.CallMethodAsync(CreateRegisterEventMessage());

            MessageBuffer CreateRegisterEventMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "sass", member: "RegisterEvent");
                writer_.WriteString(@event);
                writer_.WriteArray(properties);
                writer_.WriteString(appBusName);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Sends only the event string. No reply reader is given, so the task reports just
        /// completion or a D-Bus error.
        /// </summary>
        public Task DeregisterEventAsync(string @event)
        {
            return Connection.CallMethodAsync(CreateDeregisterEventMessage());

            MessageBuffer CreateDeregisterEventMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "s", member: "DeregisterEvent");
                writer_.WriteString(@event);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// ReadMessage_arssz turns the reply's array of two-string structs into the returned tuple
        /// array. An empty remote list gives an empty array.
        /// </summary>
        public Task<(string, string)[]> GetRegisteredEventsAsync()
        {
            return Connection.CallMethodAsync(CreateGetRegisteredEventsMessage(), (Message m, object s) => ReadMessage_arssz(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateGetRegisteredEventsMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRegisteredEvents");
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Both watchers match signals from Service.Destination on this Interface and Path by
        /// member name. ReadMessage_ss decodes each payload as two strings, and the returned
        /// IDisposable holds the subscription.
        /// </summary>
        public ValueTask<IDisposable> WatchEventListenerRegisteredAsync(Action<Exception, (string, string)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
               => WatchSignalAsync(Service.Destination, Interface, Path, "EventListenerRegistered", (Message m, object s) => ReadMessage_ss(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
        public ValueTask<IDisposable> WatchEventListenerDeregisteredAsync(Action<Exception, (string, string)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
               => WatchSignalAsync(Service.Destination, Interface, Path, "EventListenerDeregistered", (Message m, object s) => ReadMessage_ss(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
    }
}
