/*
 * Wraps one AT-SPI accessible object, addressed by a bus name and object path, as a D-Bus client
 * proxy. Each call builds a message with one of the Create…Message helpers and sends it over the
 * connection held by the base class. The reply is decoded by a static reader that receives the
 * proxy as its state object. Properties can be read one at a time through the standard properties
 * interface, all at once through GetPropertiesAsync, or watched for change signals; the last two
 * decode the same dictionary through ReadProperties. Writes go through
 * org.freedesktop.DBus.Properties.Set, with each value packed in a variant.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tmds.DBus.Protocol;
namespace Activities.Desktop.Linux.Core
{
    using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tmds.DBus.Protocol;
internal class Accessible : AccessibilityBaseObject, IAccessible
	{
		/// <summary>
		/// Used as the interface in every method-call header here, as the first argument of each
		/// property Set, as the interface named for property reads, and as the interface passed
		/// when watching for change signals.
		/// </summary>
		public const string Interface = "org.a11y.atspi.Accessible";
		public Accessible(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
		{}
		/// <summary>
		/// Two proxies are the same accessible when they address the same object path at the same
		/// bus name, so the XPath navigator knows its root again after walking back up to it.
		/// </summary>
		public override bool Equals(object? obj)
			=> obj is Accessible other && other.Service.Destination == Service.Destination && (string)other.Path == (string)Path;
		/// <summary>
		/// Hashes the same two values that Equals compares, with the path taken as its string text,
		/// so equal proxies always produce equal hash codes.
		/// </summary>
		public override int GetHashCode()
			=> HashCode.Combine(Service.Destination, (string)Path);
		public Task<(string,ObjectPath)> GetChildAtIndexAsync(Int32 index)
		{
			// The proxy itself is passed as the state object and cast back inside the lambda, so
			// the reader gets it without a closure; the reply is a single bus-name and object-path
			// pair.
			return Connection.CallMethodAsync(CreateGetChildAtIndexMessage(index), (Message m, object o) => AccessibilityBaseObject.ReadMessage_rsoz(m, (AccessibilityBaseObject)o), this);
		}
		public Task<(string,ObjectPath)[]> GetChildrenAsync()
			=> Connection.CallMethodAsync(CreateGetChildrenMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_arsoz(m, (AccessibilityBaseObject)o), this);
		public Task<Int32> GetIndexInParentAsync()
			=> Connection.CallMethodAsync(CreateGetIndexInParentMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_i(m, (AccessibilityBaseObject)o), this);
		public Task<(uint,(string,ObjectPath)[])[]> GetRelationSetAsync()
			=> Connection.CallMethodAsync(CreateGetRelationSetMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_aruarsozz(m, (AccessibilityBaseObject)o), this);
		public Task<uint> GetRoleAsync()
			=> Connection.CallMethodAsync(CreateGetRoleMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_u(m, (AccessibilityBaseObject)o), this);
		public Task<string> GetRoleNameAsync()
			=> Connection.CallMethodAsync(CreateGetRoleNameMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_s(m, (AccessibilityBaseObject)o), this);
		public Task<string> GetLocalizedRoleNameAsync()
			=> Connection.CallMethodAsync(CreateGetLocalizedRoleNameMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_s(m, (AccessibilityBaseObject)o), this);
		public Task<uint[]> GetStateAsync()
			=> Connection.CallMethodAsync(CreateGetStateMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_au(m, (AccessibilityBaseObject)o), this);
		public Task<Dictionary<string, string>> GetAttributesAsync()
			=> Connection.CallMethodAsync(CreateGetAttributesMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_aess(m, (AccessibilityBaseObject)o), this);
		public Task<(string,ObjectPath)> GetApplicationAsync()
			=> Connection.CallMethodAsync(CreateGetApplicationMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_rsoz(m, (AccessibilityBaseObject)o), this);
		public Task<string[]> GetInterfacesAsync()
			=> Connection.CallMethodAsync(CreateGetInterfacesMessage(), (Message m, object o) => AccessibilityBaseObject.ReadMessage_as(m, (AccessibilityBaseObject)o), this);
		/// <summary>
		/// Setters pass no reply reader, so nothing is returned beyond the task itself.
		/// </summary>
		public Task SetNameAsync(string value)
		    => Connection.CallMethodAsync(CreateSetNameMessage(value));
		public Task SetDescriptionAsync(string value)
		    => Connection.CallMethodAsync(CreateSetDescriptionMessage(value));
		public Task SetParentAsync((string,ObjectPath) value)
		    => Connection.CallMethodAsync(CreateSetParentMessage(value));
		public Task SetChildCountAsync(Int32 value)
		    => Connection.CallMethodAsync(CreateSetChildCountMessage(value));
		public Task SetLocaleAsync(string value)
		    => Connection.CallMethodAsync(CreateSetLocaleMessage(value));
		public Task SetAccessibleIdAsync(string value)
		    => Connection.CallMethodAsync(CreateSetAccessibleIdMessage(value));
		public Task SetHelpTextAsync(string value)
		    => Connection.CallMethodAsync(CreateSetHelpTextMessage(value));
		/// <summary>
		/// Each property getter costs one round trip for one value; when several values are needed,
		/// GetPropertiesAsync fetches them all in a single call.
		/// </summary>
		public Task<string> GetNameAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Name"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
		public Task<string> GetDescriptionAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Description"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
		public Task<(string,ObjectPath)> GetParentAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Parent"), (Message m, object s) => ReadMessage_v_rsoz(m, (AccessibilityBaseObject)s), this);
		public Task<Int32> GetChildCountAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ChildCount"), (Message m, object s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s), this);
		public Task<string> GetLocaleAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Locale"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
		public Task<string> GetAccessibleIdAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "AccessibleId"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
		public Task<string> GetHelpTextAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "HelpText"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
		/// <summary>
		/// ReadMessage_AccessibleProperties runs the whole reply body through ReadProperties, so
		/// any property the object does not report keeps its default in the returned record.
		/// </summary>
		public Task<AccessibleProperties> GetPropertiesAsync()
			=> Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object s) => ReadMessage_AccessibleProperties(m, (AccessibilityBaseObject)s), this);
		/// <summary>
		/// Registers for property-change signals on this object for Interface; each signal is
		/// decoded by ReadMessage_PropertyChanges_AccessibleProperties before it reaches handler,
		/// and disposing the returned handle ends the watch.
		/// </summary>
		public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<AccessibleProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
			=> this.WatchPropertiesChangedAsync(Interface, (Message m, object s) => ReadMessage_PropertyChanges_AccessibleProperties(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
		/// <summary>
		/// Reads a dictionary that maps a name to a variant: each entry is a name, then the
		/// variant's signature, then its value. A known name fills the matching field of the record
		/// and, when changedList is given, is appended to it in wire order. An empty dictionary
		/// yields a record of defaults and adds nothing to changedList.
		/// </summary>
		static AccessibleProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
		{
			var props = new AccessibleProperties();
			// Dictionary entries are aligned like structs, which is why the array is opened with
			// the struct type.
			var arrayEnd = reader.ReadArrayStart(DBusType.Struct);
			while(reader.HasNext(arrayEnd))
			{
				var key = reader.ReadString();
				switch (key)
				{
					case "Name":
					{
						reader.ReadSignature("s");
						props.Name = reader.ReadString();
						changedList?.Add("Name");
						break;
					}
					case "Description":
					{
						reader.ReadSignature("s");
						props.Description = reader.ReadString();
						changedList?.Add("Description");
						break;
					}
					case "Parent":
					{
						// Parent is a struct of a bus name and an object path, read by the same
						// helper that the GetChildAtIndex and GetApplication replies use.
						reader.ReadSignature("(so)");
						props.Parent = ReadType_rsoz(ref reader);
						changedList?.Add("Parent");
						break;
					}
					case "ChildCount":
					{
						reader.ReadSignature("i");
						props.ChildCount = reader.ReadInt32();
						changedList?.Add("ChildCount");
						break;
					}
					case "Locale":
					{
						reader.ReadSignature("s");
						props.Locale = reader.ReadString();
						changedList?.Add("Locale");
						break;
					}
					case "AccessibleId":
					{
						reader.ReadSignature("s");
						props.AccessibleId = reader.ReadString();
						changedList?.Add("AccessibleId");
						break;
					}
					case "HelpText":
					{
						reader.ReadSignature("s");
						props.HelpText = reader.ReadString();
						changedList?.Add("HelpText");
						break;
					}
					// An unknown name has its variant skipped rather than left unread; without
					// this, the next key read would start inside this value and later known keys
					// would be lost.
					default:
						reader.ReadVariantValue();
						break;
				}
			}
			return props;
		}
		/// <summary>
		/// The header signature "i" declares exactly the one Int32 written after it, so changing
		/// the argument list means changing both together.
		/// </summary>
		MessageBuffer CreateGetChildAtIndexMessage(Int32 index)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				signature: "i",
				member: "GetChildAtIndex");
			writer.WriteInt32(index);
			return writer.CreateMessage();
		}
		/// <summary>
		/// Methods with no arguments leave out the signature, so their body is empty.
		/// </summary>
		MessageBuffer CreateGetChildrenMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetChildren");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetIndexInParentMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetIndexInParent");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetRelationSetMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetRelationSet");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetRoleMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetRole");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetRoleNameMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetRoleName");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetLocalizedRoleNameMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetLocalizedRoleName");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetStateMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetState");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetAttributesMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetAttributes");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetApplicationMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetApplication");
			return writer.CreateMessage();
		}
		MessageBuffer CreateGetInterfacesMessage()
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: Interface,
				member: "GetInterfaces");
			return writer.CreateMessage();
		}
		/// <summary>
		/// Builds a Properties.Set call whose body is the interface name, the property name, then a
		/// variant written as its signature followed by the value. For example,
		/// SetChildCountAsync(3) writes the interface constant, "ChildCount", "i" and 3. In every
		/// Set builder the variant signature must match the value written after it.
		/// </summary>
		MessageBuffer CreateSetNameMessage(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("Name");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetDescriptionMessage(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("Description");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetParentMessage((string, ObjectPath) value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("Parent");
			// A struct variant takes the signature "(so)", and the tuple is then written by
			// WriteType_rsoz to match it.
			writer.WriteSignature("(so)");
			WriteType_rsoz(ref writer, value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetChildCountMessage(Int32 value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("ChildCount");
			writer.WriteSignature("i");
			writer.WriteInt32(value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetLocaleMessage(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("Locale");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetAccessibleIdMessage(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("AccessibleId");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return writer.CreateMessage();
		}
		MessageBuffer CreateSetHelpTextMessage(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("HelpText");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return writer.CreateMessage();
		}
		internal static AccessibleProperties ReadMessage_AccessibleProperties(Message message, AccessibilityBaseObject _)
		{
			var reader = message.GetBodyReader();
			return ReadProperties(ref reader);
		}
		/// <summary>
		/// The change signal body holds the interface name, a dictionary of changed values and a
		/// list of invalidated names, read in that order; the interface name is read only to step
		/// past it. C# evaluates constructor arguments left to right, so ReadProperties fills
		/// changedList before ToArray copies it, and ReadPropertyList starts where the dictionary
		/// ended. Reordering the arguments would break both.
		/// </summary>
		internal static PropertyChanges<AccessibleProperties> ReadMessage_PropertyChanges_AccessibleProperties(Message message, AccessibilityBaseObject _)
		{
			var reader = message.GetBodyReader();
			reader.ReadString(); // interface
			var changedList = new List<string>();
			return new PropertyChanges<AccessibleProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadPropertyList(ref reader));
		}
		/// <summary>
		/// Keeps only the invalidated names this type knows, in wire order, and drops the rest; for
		/// example, ["Name", "Foo", "Locale"] yields ["Name", "Locale"]. The list is created on the
		/// first element, so an empty array on the wire returns the shared empty array.
		/// </summary>
		internal static string[] ReadPropertyList(ref Reader reader)
		{
			List<string>? invalidated = null;
			var arrayEnd = reader.ReadArrayStart(DBusType.String);
			while(reader.HasNext(arrayEnd))
			{
				invalidated ??= new List<string>();
				var item = reader.ReadString();
				switch (item)
				{
					case "Name":
					{
						invalidated.Add("Name");
						break;
					}
					case "Description":
					{
						invalidated.Add("Description");
						break;
					}
					case "Parent":
					{
						invalidated.Add("Parent");
						break;
					}
					case "ChildCount":
					{
						invalidated.Add("ChildCount");
						break;
					}
					case "Locale":
					{
						invalidated.Add("Locale");
						break;
					}
					case "AccessibleId":
					{
						invalidated.Add("AccessibleId");
						break;
					}
					case "HelpText":
					{
						invalidated.Add("HelpText");
						break;
					}
				}
			}
			return invalidated?.ToArray() ?? Array.Empty<string>();
		}
	}
}
