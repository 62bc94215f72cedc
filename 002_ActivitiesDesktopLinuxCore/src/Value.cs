/*
 * Client-side proxy for the AT-SPI org.a11y.atspi.Value interface of one remote object, reached
 * through the connection and destination of the AccessibilityBusConnection that created it.
 * Setters write an org.freedesktop.DBus.Properties.Set call by hand, while getters send Get or
 * GetAll messages built by the base class and decode the replies with static readers. Watching for
 * changes hands ReadMessageWatch_Value to the base class, which parses the PropertiesChanged body
 * in wire order. ReadProperties serves both GetAll replies and change notifications, so one switch
 * decides which property names are understood.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core {
	/// <summary>
	/// Snapshot of the Value properties. A property missing from a reply keeps its default, 0 for
	/// the doubles and null for Text, so a real 0 cannot be told apart from an absent one without
	/// the changed list.
	/// </summary>
	record ValueProperties {

		public double MinimumValue { get; set; } = default (double);
		public double MaximumValue { get; set; } = default (double);
		public double MinimumIncrement { get; set; } = default (double);
		public double CurrentValue { get; set; } = default (double);
		public string Text { get; set; } = default (string);

	}

	class Value : AccessibilityBaseObject {
		public const string Interface = "org.a11y.atspi.Value";

		public Value(AccessibilityBusConnection service, ObjectPath path) : base (service, path)
		{
		}

		/// <summary>
		/// Builds a Properties.Set call with body (ssv): this interface's name, the property name,
		/// and a variant holding the double. The task completes when the reply arrives.
		/// </summary>
		public Task SetMinimumValueAsync(double value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("MinimumValue");
			// A variant is written as its type signature followed by its value, so this signature
			// must match the WriteDouble that follows or the body would not parse.
			writer.WriteSignature("d");
			writer.WriteDouble(value);
			return Connection.CallMethodAsync(writer.CreateMessage());
		}

		public Task SetMaximumValueAsync(double value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("MaximumValue");
			writer.WriteSignature("d");
			writer.WriteDouble(value);
			return Connection.CallMethodAsync(writer.CreateMessage());
		}

		public Task SetMinimumIncrementAsync(double value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("MinimumIncrement");
			writer.WriteSignature("d");
			writer.WriteDouble(value);
			return Connection.CallMethodAsync(writer.CreateMessage());
		}

		public Task SetCurrentValueAsync(double value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("CurrentValue");
			writer.WriteSignature("d");
			writer.WriteDouble(value);
			return Connection.CallMethodAsync(writer.CreateMessage());
		}

		/// <summary>
		/// Same Set call as the numeric setters, but the variant carries signature s and a string.
		/// </summary>
		public Task SetTextAsync(string value)
		{
			var writer = Connection.GetMessageWriter();
			writer.WriteMethodCallHeader(
				destination: Service.Destination,
				path: Path,
				@interface: "org.freedesktop.DBus.Properties",
				signature: "ssv",
				member: "Set");
			writer.WriteString(Interface);
			writer.WriteString("Text");
			writer.WriteSignature("s");
			writer.WriteString(value);
			return Connection.CallMethodAsync(writer.CreateMessage());
		}

		/// <summary>
		/// The state argument carries this object into the lambda, so the lambda captures nothing.
		/// Every getter below uses the same pattern.
		/// </summary>
		public Task<double> GetMinimumValueAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "MinimumValue"), (Message m, object? s) => ReadMessage_v_d(m, (AccessibilityBaseObject)s!), this);

		public Task<double> GetMaximumValueAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "MaximumValue"), (Message m, object? s) => ReadMessage_v_d(m, (AccessibilityBaseObject)s!), this);

		public Task<double> GetMinimumIncrementAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "MinimumIncrement"), (Message m, object? s) => ReadMessage_v_d(m, (AccessibilityBaseObject)s!), this);

		public Task<double> GetCurrentValueAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "CurrentValue"), (Message m, object? s) => ReadMessage_v_d(m, (AccessibilityBaseObject)s!), this);

		public Task<string> GetTextAsync()
			=> Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Text"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);

		/// <summary>
		/// One GetAll round trip fetches every property, and ReadMessage_Value decodes the reply
		/// dictionary.
		/// </summary>
		public Task<ValueProperties> GetPropertiesAsync()
			=> Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => ReadMessage_Value(m, (AccessibilityBaseObject)s!), this);

		/// <summary>
		/// handler receives a PropertyChanges built by ReadMessageWatch_Value.
		/// emitOnCapturedContext and flags are passed through unchanged.
		/// </summary>
		public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ValueProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
					=> WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessageWatch_Value(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

		/// <summary>
		/// Reads an a{sv} dictionary: for each entry, the key, then the variant's signature and
		/// value. Unknown keys are skipped with ReadVariantValue so the reader stays at the start
		/// of the next entry. For {CurrentValue: 5.0, Foo: "x"} the result has CurrentValue 5.0 and
		/// the other fields at their defaults, and changedList receives only CurrentValue.
		/// </summary>
		private static ValueProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
		{
			var value = new ValueProperties ();
			// D-Bus aligns dictionary entries like structs, which is why the array is opened with
			// DBusType.Struct.
			var headers = reader.ReadArrayStart(DBusType.Struct);
			while (reader.HasNext(headers)) {
				var key = reader.ReadString();
				switch(key)
				{
					case "MinimumValue":
						reader.ReadSignature("d");
						value.MinimumValue = reader.ReadDouble();
						changedList?.Add("MinimumValue");
						break;
					case "MaximumValue":
						reader.ReadSignature("d");
						value.MaximumValue = reader.ReadDouble();
						changedList?.Add("MaximumValue");
						break;
					case "MinimumIncrement":
						reader.ReadSignature("d");
						value.MinimumIncrement = reader.ReadDouble();
						changedList?.Add("MinimumIncrement");
						break;
					case "CurrentValue":
						reader.ReadSignature("d");
						value.CurrentValue = reader.ReadDouble();
						changedList?.Add("CurrentValue");
						break;
					case "Text":
						reader.ReadSignature("s");
						value.Text = reader.ReadString();
						changedList?.Add("Text");
						break;
					default:
						reader.ReadVariantValue();
						break;
				}
			}
			return value;
		}

		/// <summary>
		/// A GetAll reply body is only the dictionary, so no changed list is kept.
		/// </summary>
		internal static ValueProperties ReadMessage_Value(Message message, AccessibilityBaseObject _)
		{
			var reader = message.GetBodyReader();
			return ReadProperties(ref reader);
		}

		/// <summary>
		/// The body must be read in wire order. ReadProperties consumes the changed dictionary and
		/// leaves the reader at the invalidated-names array for ReadInvalidated.
		/// </summary>
		internal static PropertyChanges<ValueProperties> ReadMessageWatch_Value(Message message, AccessibilityBaseObject _)
		{
			var reader = message.GetBodyReader();
			reader.ReadString(); // interface
			var changedList = new List<string>();
			var value = ReadProperties(ref reader, changedList);
			return new PropertyChanges<ValueProperties>(value, changedList.ToArray(), ReadInvalidated(ref reader));
		}

		/// <summary>
		/// Keeps only the five known property names and drops any other name, so [Text, Foo] gives
		/// [Text].
		/// </summary>
		internal static string[] ReadInvalidated(ref Reader reader)
		{
			List<string>? _invalidated = null;
			var headers = reader.ReadArrayStart(DBusType.String);
			while (reader.HasNext(headers)) {
				if (_invalidated == null)
					_invalidated = new List<string>();
				var key = reader.ReadString();
				switch(key)
				{
					case "MinimumValue":
						_invalidated.Add("MinimumValue");
						break;
					case "MaximumValue":
						_invalidated.Add("MaximumValue");
						break;
					case "MinimumIncrement":
						_invalidated.Add("MinimumIncrement");
						break;
					case "CurrentValue":
						_invalidated.Add("CurrentValue");
						break;
					case "Text":
						_invalidated.Add("Text");
						break;
				}
			}
			// An empty array on the wire leaves the list null, which yields a shared empty array.
			return _invalidated?.ToArray() ?? Array.Empty<string>();
		}
	}
}
