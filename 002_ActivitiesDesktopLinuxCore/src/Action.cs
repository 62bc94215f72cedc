/*
 * Wraps the AT-SPI Action interface of one remote accessible object over D-Bus, using
 * Tmds.DBus.Protocol. Each public method builds a request with a private Create...Message helper
 * and sends it through Connection.CallMethodAsync. Where a result is expected, the call also
 * passes a static reader and this as the state object, which the lambda casts back to
 * AccessibilityBaseObject. Property writes go through org.freedesktop.DBus.Properties.Set. Full
 * property snapshots and PropertiesChanged signals are both decoded by ReadProperties, and change
 * signals additionally use ReadPropertyNames for the invalidated list.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Collections.Generic;

namespace Activities.Desktop.Linux.Core
{
    internal class Action : AccessibilityBaseObject, IAction
    {
        /// <summary>
        /// Serves as the interface of every direct method call below and as the interface argument
        /// of the property Get, GetAll, Set and change-watch messages, so all traffic about this
        /// object agrees on it.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Action";
        public Action(AccessibilityBusConnection service, ObjectPath path) : base (service, path)
        {}

        /// <summary>
        /// The index is written as the only body argument under signature "i", and the reply is
        /// decoded by ReadMessage_s. GetName, GetLocalizedName, GetKeyBinding and DoAction follow
        /// the same index-based pattern.
        /// </summary>
        public Task<string> GetDescriptionAsync (int index)
        {
			return Connection.CallMethodAsync(CreateGetDescriptionMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetNameAsync (int index)
        {
			return Connection.CallMethodAsync(CreateGetNameMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetLocalizedNameAsync (int index)
        {
			return Connection.CallMethodAsync(CreateGetLocalizedNameMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetKeyBindingAsync (int index)
        {
			return Connection.CallMethodAsync(CreateGetKeyBindingMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Fetches name, localized name and description for every action in one round trip, instead
        /// of three indexed calls per action; the request has no body.
        /// </summary>
        public Task<(string name, string localized_name, string description)[]> GetActionsAsync ()
        {
			return Connection.CallMethodAsync(CreateGetActionsMessage(), (Message m, object? s) => ReadMessage_arsssz(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<bool> DoActionAsync (int index)
        {
			return Connection.CallMethodAsync(CreateDoActionMessage(index), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// No reader is passed, so the task completes without a decoded result once the Set call
        /// returns.
        /// </summary>
        public Task SetNActionsAsync (int value)
        {
			return Connection.CallMethodAsync(CreateSetNActionsMessage(value));
        }

        public Task<int> GetNActionsAsync ()
        {
			// Reads one property by name, and the reply is decoded by ReadMessage_v_i.
			return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NActions"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<ActionProperties> GetPropertiesAsync()
        {
			// Properties the reply does not contain keep their defaults in the returned
			// ActionProperties.
			return Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => ReadMessage(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Binds the generic watcher to this interface and to this type's signal decoder, so
        /// handlers receive typed ActionProperties plus the changed and invalidated name lists.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ActionProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessage_PropertiesChanged(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Shared by GetAll replies and PropertiesChanged signals; when changedList is given, each
        /// recognised key is appended to it, so a signal carrying {"NActions": 2} yields
        /// props.NActions == 2 and changedList == ["NActions"].
        /// </summary>
        private static ActionProperties ReadProperties (ref Reader reader, List<string>? changedList = null)
        {
            var props = new ActionProperties();
			// An a{sv} dictionary's entries are aligned like structs, which is why the array start
			// is read with DBusType.Struct.
			var arrayEnd = reader.ReadArrayStart(DBusType.Struct);
			while(reader.HasNext(arrayEnd))
			{
				var key = reader.ReadString();
				switch(key)
				{
					case "NActions":
					// A variant carries its own type signature before its value, so the signature
					// must be consumed first or ReadInt32 would read signature bytes.
					reader.ReadSignature("i");
					props.NActions = reader.ReadInt32();
					changedList?.Add("NActions");
					break;
					default:
					// Unknown keys are skipped value and all, which keeps the reader positioned at
					// the next entry; otherwise the next ReadString would start inside the skipped
					// value.
					reader.ReadVariantValue();
					break;
				}
			}
            return props;
        }

        private MessageBuffer CreateGetDescriptionMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetDescription");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetNameMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetName");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetLocalizedNameMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetLocalizedName");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetKeyBindingMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetKeyBinding");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActionsMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: null,
                member: "GetActions");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateDoActionMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "DoAction");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds a standard Properties.Set call whose body is (interface name, property name,
        /// variant), matching signature "ssv".
        /// </summary>
        private MessageBuffer CreateSetNActionsMessage(int value)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ssv",
                member: "Set");
            writer.WriteString(Interface);
            writer.WriteString("NActions");
            // The variant's inner signature has to precede its value, mirroring what
            // ReadProperties expects on the read side.
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }

        /// <summary>
        /// The discarded second parameter only lets this method fit the reader delegate shape used
        /// with CallMethodAsync.
        /// </summary>
        internal static ActionProperties ReadMessage(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }


        internal static PropertyChanges<ActionProperties> ReadMessage_PropertiesChanged(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            reader.ReadString(); // Skip interface
            // The signal body is read in wire order: changed dictionary, then invalidated names.
            // Swapping the two reads would misparse the message.
            var changedList = new List<string>();
            return new PropertyChanges<ActionProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadPropertyNames(ref reader));
        }

        /// <summary>
        /// Keeps only invalidated names this type knows and drops the rest; when none match, the
        /// result is an empty array rather than null.
        /// </summary>
        internal static string[] ReadPropertyNames(ref Reader reader)
        {
            List<string>? strings = null;
            var arrayEnd = reader.ReadArrayStart(DBusType.String);
            while(reader.HasNext(arrayEnd))
            {
                strings ??= new List<string>();
                var key = reader.ReadString();
                switch(key)
                {
                    case "NActions":
                    strings.Add("NActions") ;
                    break;
                }
            }
            return strings?.ToArray() ?? Array.Empty<string>();
        }
    }
}
