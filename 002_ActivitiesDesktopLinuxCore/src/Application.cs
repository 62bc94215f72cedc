/*
 * Wraps the AT-SPI Application interface of one remote accessible application over D-Bus, using
 * Tmds.DBus.Protocol. GetLocale is a direct method call. The four properties can be read one at a
 * time, read together into an ApplicationProperties record, or watched for changes. Each setter
 * sends a standard org.freedesktop.DBus.Properties.Set message built by its own Create...Message
 * helper. Replies and signals are decoded by static readers that receive this as the call state.
 * ReadProperties serves both full snapshots and PropertiesChanged signals.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Collections.Generic;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Holds one decoded snapshot; any property absent from a reply stays at its default, which is
    /// null for the strings and 0 for Id.
    /// </summary>
    internal record ApplicationProperties
    {
        public string ToolkitName { get; set; }
        public string Version { get; set; }
        public string AtspiVersion { get; set; }
        public int Id { get; set; }
    }
    internal class Application : AccessibilityBaseObject
    {
        /// <summary>
        /// Used both for the GetLocale call and as the interface argument of every property Get,
        /// GetAll, Set and change watch below.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Application";
        public Application(AccessibilityBusConnection service, ObjectPath path) : base (service, path)
        {}

        /// <summary>
        /// The lctype value is sent unchanged as a D-Bus uint32 (signature "u"), and the reply is
        /// decoded by ReadMessage_s.
        /// </summary>
        public Task<string> GetLocaleAsync (uint lctype)
        {
			return Connection.CallMethodAsync(CreateGetLocaleMessage(lctype), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Each of the four setters sends a Properties.Set and passes no reader, so the returned
        /// task carries no value.
        /// </summary>
        public Task SetToolkitNameAsync (string value)
        {
			return Connection.CallMethodAsync(CreateSetToolkitNameMessage(value));
        }

        public Task SetVersionAsync (string value)
        {
			return Connection.CallMethodAsync(CreateSetVersionMessage(value));
        }

        public Task SetAtspiVersionAsync (string value)
        {
			return Connection.CallMethodAsync(CreateSetAtspiVersionMessage(value));
        }

        public Task SetIdAsync (int value)
        {
			return Connection.CallMethodAsync(CreateSetIdMessage(value));
        }

        /// <summary>
        /// Each string getter asks for one named property, and ReadMessage_v_s decodes the reply;
        /// GetIdAsync differs only in using ReadMessage_v_i.
        /// </summary>
        public Task<string> GetToolkitNameAsync ()
        {
			return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ToolkitName"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetVersionAsync ()
        {
			return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Version"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetAtspiVersionAsync ()
        {
			return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "AtspiVersion"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<int> GetIdAsync ()
        {
			return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Id"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// One GetAll round trip fills all four properties that the reply contains, instead of four
        /// separate Get calls.
        /// </summary>
        public Task<ApplicationProperties> GetPropertiesAsync()
        {
			return Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => ReadMessage(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Ties the generic watcher to this interface and to ReadMessage_PropertiesChanged, so
        /// handlers get typed ApplicationProperties with changed and invalidated name lists.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ApplicationProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessage_PropertiesChanged(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Walks the a{sv} dictionary key by key. With a changedList, each recognised key is
        /// recorded, so {"Version": "2", "Id": 7} sets Version and Id and records ["Version", "Id"]
        /// in that order.
        /// </summary>
        private static ApplicationProperties ReadProperties (ref Reader reader, List<string>? changedList = null)
        {
            var props = new ApplicationProperties();
			// Dictionary entries align like structs, hence DBusType.Struct for the array start.
			var arrayEnd = reader.ReadArrayStart(DBusType.Struct);
			while(reader.HasNext(arrayEnd))
			{
				var key = reader.ReadString();
				switch(key)
				{
					case "ToolkitName":
					// Each known case consumes the variant's signature before its value; the
					// expected signature is "s" for the three strings and "i" for Id.
					reader.ReadSignature("s");
					props.ToolkitName = reader.ReadString();
					changedList?.Add("ToolkitName");
					break;
					case "Version":
					reader.ReadSignature("s");
					props.Version = reader.ReadString();
					changedList?.Add("Version");
					break;
					case "AtspiVersion":
					reader.ReadSignature("s");
					props.AtspiVersion = reader.ReadString();
					changedList?.Add("AtspiVersion");
					break;
					case "Id":
					reader.ReadSignature("i");
					props.Id = reader.ReadInt32();
					changedList?.Add("Id");
					break;
					default:
					// Unknown keys are skipped entirely so the next iteration starts on a key, not
					// mid-value.
					reader.ReadVariantValue();
					break;
				}
			}
            return props;
        }

        private MessageBuffer CreateGetLocaleMessage(uint lctype)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "u",
                member: "GetLocale");
            writer.WriteUInt32(lctype);
            return writer.CreateMessage();
        }

        /// <summary>
        /// All four Set builders share the same shape: a "ssv" body with this interface name, the
        /// property name, then a variant whose signature must be written before its value.
        /// </summary>
        private MessageBuffer CreateSetToolkitNameMessage(string value)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ssv",
                member: "Set");
            writer.WriteString(Interface);
            writer.WriteString("ToolkitName");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateSetVersionMessage(string value)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ssv",
                member: "Set");
            writer.WriteString(Interface);
            writer.WriteString("Version");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateSetAtspiVersionMessage(string value)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ssv",
                member: "Set");
            writer.WriteString(Interface);
            writer.WriteString("AtspiVersion");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }

        private MessageBuffer CreateSetIdMessage(int value)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ssv",
                member: "Set");
            writer.WriteString(Interface);
            writer.WriteString("Id");
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }

        /// <summary>
        /// The unused second parameter exists only to match the reader delegate shape passed to
        /// CallMethodAsync.
        /// </summary>
        internal static ApplicationProperties ReadMessage(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }


        internal static PropertyChanges<ApplicationProperties> ReadMessage_PropertiesChanged(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The changed dictionary is read before the invalidated names because that is their
            // order in the signal body.
            reader.ReadString(); // Skip interface
            var changedList = new List<string>();
            return new PropertyChanges<ApplicationProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadPropertyNames(ref reader));
        }

        /// <summary>
        /// Filters the invalidated names down to the four known properties. An unmatched or empty
        /// array yields an empty result, never null.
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
                    case "ToolkitName":
                    strings.Add("ToolkitName") ;
                    break;
                    case "Version":
                    strings.Add("Version") ;
                    break;
                    case "AtspiVersion":
                    strings.Add("AtspiVersion") ;
                    break;
                    case "Id":
                    strings.Add("Id") ;
                    break;
                }
            }
            return strings?.ToArray() ?? Array.Empty<string>();
        }
    }
}
