/*
 * Provides D-Bus client objects, built on Tmds.DBus.Protocol, for the accessibility status and bus
 * services. SessionDbus pairs a Connection with a destination name and creates Status and Bus
 * objects. Both derive from BusObject, which builds org.freedesktop.DBus.Properties Get and GetAll
 * calls, registers signal match rules and reads single-value replies. Status reads and writes the
 * two boolean properties of org.a11y.Status and turns GetAll replies and PropertiesChanged signals
 * into StatusProperties. IAccessible declares the async contract for an accessible element, whose
 * related objects are addressed as (bus name, object path) pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

#pragma warning disable CA1512
#pragma warning disable CA1031 // Do not catch general exception types
#pragma warning disable 8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.

/// <summary>
/// Children, parent and application come back as (bus name, object path) pairs, so a caller needs
/// both parts to address the next object.
/// </summary>
internal interface IAccessible
{
    Task<(string Bus, ObjectPath Path)> GetChildAtIndexAsync(int index);
    Task<(string Bus, ObjectPath Path)[]> GetChildrenAsync();
    Task<int> GetIndexInParentAsync();
    /// <summary>
    /// Each relation is a numeric relation type paired with the (bus name, object path) targets it
    /// points to.
    /// </summary>
    Task<(uint, (string, ObjectPath)[])[]> GetRelationSetAsync();
    Task<uint> GetRoleAsync();
    Task<string> GetRoleNameAsync();
    Task<string> GetLocalizedRoleNameAsync();
    Task<uint[]> GetStateAsync();
    Task<Dictionary<string, string>> GetAttributesAsync();
    Task<(string, ObjectPath)> GetApplicationAsync();
    Task<string[]> GetInterfacesAsync();
    Task SetNameAsync(string value);
    Task SetDescriptionAsync(string value);
    Task SetParentAsync((string, ObjectPath) value);
    Task SetChildCountAsync(int value);
    Task SetLocaleAsync(string value);
    Task SetAccessibleIdAsync(string value);
    Task SetHelpTextAsync(string value);
    Task<string> GetNameAsync();
    Task<string> GetDescriptionAsync();
    Task<(string, ObjectPath)> GetParentAsync();
    Task<int> GetChildCountAsync();
    Task<string> GetLocaleAsync();
    Task<string> GetAccessibleIdAsync();
    Task<string> GetHelpTextAsync();
    Task<AccessibleProperties> GetPropertiesAsync();
    ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception, PropertyChanges<AccessibleProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None);
    AccessibilityBusConnection Service { get; }
    ObjectPath Path { get; }

    /// <summary>
    /// These two WatchSignalAsync overloads have the same signatures as the public ones on
    /// BusObject.
    /// </summary>
    ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal,
        MessageValueReader<TArg> reader, Action<Exception, TArg> handler, bool emitOnCapturedContext,
        ObserverFlags flags);
    ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal,
        Action<Exception> handler, bool emitOnCapturedContext, ObserverFlags flags);
}

/// <summary>
/// Holds values parsed from a GetAll reply or a PropertiesChanged signal; a property missing from
/// the message stays false.
/// </summary>
internal record StatusProperties : IEquatable<StatusProperties>
{
    public bool IsEnabled { get; set; }
    public bool ScreenReaderEnabled { get; set; }
}

internal class Status : BusObject
{
    private const string Interface = "org.a11y.Status";

    public Status(SessionDbus service, ObjectPath path) : base(service, path)
    {
    }

    /// <summary>
    /// Sends Properties.Set with header signature "ssv": interface name, property name, then a
    /// variant written as its signature "b" followed by the bool. The "v" in the header and the
    /// WriteSignature/WriteBool pair must change together, or the call body no longer matches its
    /// signature.
    /// </summary>
    public Task SetIsEnabledAsync(bool value)
    {
        return Connection.CallMethodAsync(CreateMessage());

        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(destination: Service.Destination,
                                         path: Path,
                                         @interface: "org.freedesktop.DBus.Properties",
                                         member: "Set",
                                         signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("IsEnabled");
            writer.WriteSignature("b");
            writer.WriteBool(value);
            return writer.CreateMessage();
        }
    }

    public Task SetScreenReaderEnabledAsync(bool value)
    {
        return Connection.CallMethodAsync(CreateMessage());

        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(destination: Service.Destination,
                                         path: Path,
                                         @interface: "org.freedesktop.DBus.Properties",
                                         member: "Set",
                                         signature: "ssv");
            writer.WriteString(Interface);
            writer.WriteString("ScreenReaderEnabled");
            writer.WriteSignature("b");
            writer.WriteBool(value);
            return writer.CreateMessage();
        }
    }

    /// <summary>
    /// The Get reply is a variant, so ReadMessage_v_b reads the "b" signature before the bool.
    /// Passing this as state keeps the lambda from capturing anything.
    /// </summary>
    public Task<bool> GetIsEnabledAsync()
    {
        return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "IsEnabled"), (m, s) => ReadMessage_v_b(m, (BusObject)s), this);
    }

    public Task<bool> GetScreenReaderEnabledAsync()
    {
        return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ScreenReaderEnabled"), (m, s) => ReadMessage_v_b(m, (BusObject)s), this);
    }

    /// <summary>
    /// GetAll returns every property of the interface as a{sv}, which ReadProperties parses.
    /// </summary>
    public Task<StatusProperties> GetPropertiesAsync()
        => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (m, s) => GetPropertiesReadMessage(m, (BusObject)s), this);

    /// <summary>
    /// The match rule built in BusObject filters on this interface name, so only Status changes
    /// reach the handler.
    /// </summary>
    public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception, PropertyChanges<StatusProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => WatchPropertiesChangedAsync<StatusProperties>(Interface, (m, s) => WatchPropertiesChangedReadMessage(m, (BusObject)s), handler, emitOnCapturedContext, flags);

    /// <summary>
    /// Walks an a{sv} dictionary. Known keys read the variant signature and then the bool; any
    /// other key skips its variant value so the reader stays positioned on the next entry. When
    /// changedList is given, each known key read is appended. Example: {IsEnabled: true, Foo: 3}
    /// gives IsEnabled true, ScreenReaderEnabled false, changedList ["IsEnabled"].
    /// </summary>
    private static StatusProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
    {
        var arg = new StatusProperties();
        // Dictionary entries are opened with struct alignment, which is how D-Bus lays out dict
        // entries.
        var dict = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(dict))
        {
            switch (reader.ReadString())
            {
                case "IsEnabled":
                    reader.ReadSignature("b");
                    arg.IsEnabled = reader.ReadBool();
                    changedList?.Add("IsEnabled");
                    break;
                case "ScreenReaderEnabled":
                    reader.ReadSignature("b");
                    arg.ScreenReaderEnabled = reader.ReadBool();
                    changedList?.Add("ScreenReaderEnabled");
                    break;
                default:
                    reader.ReadVariantValue();
                    break;
            }
        }

        return arg;
    }

    /// <summary>
    /// The unused BusObject parameter only fits the MessageValueReader callback shape.
    /// </summary>
    internal static StatusProperties GetPropertiesReadMessage(Message message, BusObject _)
    {
        var reader = message.GetBodyReader();
        return ReadProperties(ref reader);
    }

    /// <summary>
    /// A PropertiesChanged body is (interface string, a{sv} changed, as invalidated), read in that
    /// order. The interface string is discarded. C# evaluates arguments left to right, so
    /// ReadProperties fills changedList before ToArray runs and before the invalidated array is
    /// read.
    /// </summary>
    internal static PropertyChanges<StatusProperties> WatchPropertiesChangedReadMessage(Message message, BusObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadString();
        var changedList = new List<string>();
        var invalidatedList = new List<string>();
        return new PropertyChanges<StatusProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadInvalidatedList(ref reader));
    }

    /// <summary>
    /// Keeps only the two known property names from an array of strings and drops the rest.
    /// Example: ["IsEnabled", "Other"] gives ["IsEnabled"]. An empty array returns Array.Empty; a
    /// non-empty array with no known names returns a new empty array.
    /// </summary>
    internal static string[] ReadInvalidatedList(ref Reader reader)
    {
        List<string>? invalidated = null;
        var invalidated_ary = reader.ReadArrayStart(DBusType.String);
        while (reader.HasNext(invalidated_ary))
        {
            if (invalidated is null)
            {
                invalidated = new List<string>();
            }

            switch (reader.ReadString())
            {
                case "IsEnabled":
                    invalidated.Add("IsEnabled");
                    break;
                case "ScreenReaderEnabled":
                    invalidated.Add("ScreenReaderEnabled");
                    break;
            }
        }

        return invalidated?.ToArray() ?? Array.Empty<string>();
    }
}

/// <summary>
/// Calls GetAddress on org.a11y.Bus and returns the single string in the reply.
/// </summary>
internal class Bus : BusObject
{
    private const string Interface = "org.a11y.Bus";

    public Bus(SessionDbus service, ObjectPath path) : base(service, path)
    {
    }

    public Task<string> GetAddressAsync()
    {
        return Connection.CallMethodAsync(CreateMessage(), (m, s) => ReadMessage_s(m, (BusObject)s), this);

        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(destination: Service.Destination,
                                         path: Path,
                                         @interface: Interface,
                                         member: "GetAddress");
            return writer.CreateMessage();
        }
    }
}

/// <summary>
/// Holds the connection and destination that every object it creates sends to, through its Service
/// property.
/// </summary>
internal class SessionDbus
{
    public SessionDbus(Connection connection, string destination)
    {
        Connection = connection;
        Destination = destination;
    }

    public Connection Connection { get; }
    public string Destination { get; }

    public Status CreateStatus(string path)
    {
        return new Status(this, path);
    }

    public Bus CreateBus(string path)
    {
        return new Bus(this, path);
    }
}

internal class BusObject
{
    public SessionDbus Service { get; }
    public ObjectPath Path { get; }

    /// <summary>
    /// Read through Service on each access, so all objects from one SessionDbus share a connection.
    /// </summary>
    protected Connection Connection => Service.Connection;

    protected BusObject(SessionDbus service, ObjectPath path)
    {
        Service = service;
        Path = path;
    }

    /// <summary>
    /// Builds a Properties.Get call; the reply is a single variant.
    /// </summary>
    protected MessageBuffer CreateGetPropertyMessage(string @interface, string property)
    {
        var writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination,
                                     path: Path,
                                     @interface: "org.freedesktop.DBus.Properties",
                                     member: "Get",
                                     signature: "ss");
        writer.WriteString(@interface);
        writer.WriteString(property);
        return writer.CreateMessage();
    }

    protected MessageBuffer CreateGetAllPropertiesMessage(string @interface)
    {
        var writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination,
                                     path: Path,
                                     @interface: "org.freedesktop.DBus.Properties",
                                     member: "GetAll",
                                     signature: "s");
        writer.WriteString(@interface);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Arg0 matches the first signal argument, the interface name, so changes for other interfaces
    /// on the same path are filtered out. The handler travels as state and is cast back inside a
    /// static lambda.
    /// </summary>
    protected ValueTask<IDisposable> WatchPropertiesChangedAsync<TProperties>(string @interface, MessageValueReader<PropertyChanges<TProperties>> reader, Action<Exception, PropertyChanges<TProperties>> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type = MessageType.Signal,
            Sender = Service.Destination,
            Path = Path,
            Interface = "org.freedesktop.DBus.Properties",
            Member = "PropertiesChanged",
            Arg0 = @interface
        };
        return Connection.AddMatchAsync(rule, reader, static (ex, changes, rs, hs) => ((Action<Exception, PropertyChanges<TProperties>>)hs!)(ex, changes), this, handler, emitOnCapturedContext, flags);
    }

    /// <summary>
    /// The caller supplies sender, path, interface and member, and a reader that decodes the signal
    /// body into TArg.
    /// </summary>
    public ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type = MessageType.Signal,
            Sender = sender,
            Path = path,
            Member = signal,
            Interface = @interface
        };
        return Connection.AddMatchAsync(rule, reader, static (Exception ex, TArg arg, object? rs, object? hs) => ((Action<Exception, TArg>)hs!)(ex, arg), this, handler, emitOnCapturedContext, flags);
    }

    public ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type = MessageType.Signal,
            Sender = sender,
            Path = path,
            Member = signal,
            Interface = @interface
        };
        // Signals whose body is not needed: the reader returns null and the wrapper passes only
        // the exception to the handler.
        return Connection.AddMatchAsync<object>(rule, static (message, _) => null!, static (Exception ex, object _1, object? rs, object? hs) => ((Action<Exception>)hs!)(ex), this, handler, emitOnCapturedContext, flags);
    }

    /// <summary>
    /// Reads a variant holding a bool: signature "b", then the value.
    /// </summary>
    protected static bool ReadMessage_v_b(Message message, BusObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("b");
        return reader.ReadBool();
    }

    /// <summary>
    /// Reads a reply whose body is one string, such as the GetAddress result.
    /// </summary>
    protected static string ReadMessage_s(Message message, BusObject _)
    {
        var reader = message.GetBodyReader();
        return reader.ReadString();
    }
}
