/*
 * Builds D-Bus messages and decodes replies and signals for one object path on an accessibility
 * bus connection, using Tmds.DBus.Protocol. A derived object supplies the service and path once.
 * The message builders then address calls to Service.Destination at Path, and the watch methods
 * register match rules on the same connection so that signals reach a handler. Each ReadMessage_
 * method opens a message body and hands the reader to ReadType_ helpers, which decode nested
 * structs, arrays and dictionaries by calling one another in wire order. The WriteType_ helpers do
 * the reverse for arguments written into an outgoing MessageWriter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

internal class AccessibilityBaseObject
{
    /// <summary>
    /// The bus connection and destination name that every message built or matched here is
    /// addressed to.
    /// </summary>
    public AccessibilityBusConnection Service { get; }

    public ObjectPath Path { get; }

    /// <summary>
    /// Read through Service on each access rather than stored, so it is whatever connection Service
    /// holds at that moment.
    /// </summary>
    protected Connection Connection => Service.Connection;

    protected AccessibilityBaseObject(AccessibilityBusConnection service, ObjectPath path)
    {
        Service = service;
        Path = path;
    }

    /// <summary>
    /// Builds a call to the standard org.freedesktop.DBus.Properties.Get method. The "ss" body is
    /// the interface name followed by the property name, in that order. The reply carries the value
    /// inside a variant, so it is decoded with one of the ReadMessage_v_ readers below, which
    /// consume the variant's signature before the value.
    /// </summary>
    protected MessageBuffer CreateGetPropertyMessage(string @interface, string property)
    {
        var writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Get", signature: "ss");
        writer.WriteString(@interface);
        writer.WriteString(property);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds a call to Properties.GetAll with the interface name as its only argument, so one
    /// reply holds all properties of that interface.
    /// </summary>
    protected MessageBuffer CreateGetAllPropertiesMessage(string @interface)
    {
        var writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "GetAll", signature: "s");
        writer.WriteString(@interface);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Subscribes to the PropertiesChanged signal from this service and path. The signal's first
    /// argument is the interface name, so matching Arg0 against it keeps out changes on other
    /// interfaces of the same object. The returned IDisposable represents the subscription.
    /// </summary>
    protected ValueTask<IDisposable> WatchPropertiesChangedAsync<TProperties>(string @interface, MessageValueReader<PropertyChanges<TProperties>> reader, Action<Exception, PropertyChanges<TProperties>> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type       = MessageType.Signal,
            Sender     = Service.Destination,
            Path       = Path,
            Interface  = "org.freedesktop.DBus.Properties",
            Member     = "PropertiesChanged",
            Arg0       = @interface
        };
        // The static lambda captures nothing. The handler travels as the handler-state argument
        // and is cast back to its delegate type here, while this object is passed as the reader
        // state.
        return Connection.AddMatchAsync(rule, reader, static (ex, changes, rs, hs) => ((Action<Exception, PropertyChanges<TProperties>>)hs!)(ex, changes), this, handler, emitOnCapturedContext, flags);
    }

    /// <summary>
    /// Unlike the property watcher, the caller gives the sender, path and interface, so a signal
    /// from any object can be watched. Each signal body is decoded by reader before handler
    /// receives it.
    /// </summary>
    public ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type      = MessageType.Signal,
            Sender    = sender,
            Path      = path,
            Member    = signal,
            Interface = @interface
        };
        return Connection.AddMatchAsync(rule, reader, static (ex, arg, rs, hs) => ((Action<Exception, TArg>)hs!)(ex, arg), this, handler, emitOnCapturedContext, flags);
    }

    /// <summary>
    /// Overload for signals whose arguments are not needed: the handler receives only the exception
    /// argument.
    /// </summary>
    public ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception> handler, bool emitOnCapturedContext, ObserverFlags flags)
    {
        var rule = new MatchRule
        {
            Type      = MessageType.Signal,
            Sender    = sender,
            Path      = path,
            Member    = signal,
            Interface = @interface
        };
        // The reader returns null without touching the body, and the dispatch lambda drops that
        // value, so only the exception reaches the handler.
        return Connection.AddMatchAsync<object>(rule, (message, state) => null!, static (ex, v, rs, hs) => ((Action<Exception>)hs!)(ex), this, handler, emitOnCapturedContext, flags);
    }

    /// <summary>
    /// The suffix of each reader name spells the wire signature it expects. Here r and z bracket a
    /// struct, a marks an array, e a dictionary entry, and v_ a variant whose signature is read
    /// first. So rsoz reads a struct holding a string and then an object path.
    /// </summary>
    protected static (string, ObjectPath) ReadMessage_rsoz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_rsoz(ref reader);
    }

    protected static (string, ObjectPath)[] ReadMessage_arsoz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arsoz(ref reader);
    }

    /// <summary>
    /// Decodes an array of structs, each holding a uint and a nested array of (string, object path)
    /// structs. The nesting is handled by ReadType_ruarsozz.
    /// </summary>
    protected static (uint, (string, ObjectPath)[])[] ReadMessage_aruarsozz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_aruarsozz(ref reader);
    }

    protected static uint ReadMessage_u(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadUInt32();

    protected static string ReadMessage_s(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadString();

    protected static uint[] ReadMessage_au(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadArrayOfUInt32();

    /// <summary>
    /// Decodes a string-to-string dictionary; see ReadType_aess for how repeated keys are handled.
    /// </summary>
    protected static Dictionary<string, string> ReadMessage_aess(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_aess(ref reader);
    }

    protected static string[] ReadMessage_as(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadArrayOfString();

    /// <summary>
    /// Fits a Properties.Get reply: the body is a variant, so its signature "s" is consumed before
    /// the string itself is read.
    /// </summary>
    protected static string ReadMessage_v_s(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("s");
        return reader.ReadString();
    }

    /// <summary>
    /// Same pattern as ReadMessage_v_s, but the variant holds a (so) struct, which is returned as a
    /// (string, ObjectPath) pair.
    /// </summary>
    protected static (string, ObjectPath) ReadMessage_v_rsoz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(so)");
        return ReadType_rsoz(ref reader);
    }

    protected static int ReadMessage_i(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadInt32();

    protected static int ReadMessage_v_i(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("i");
        return reader.ReadInt32();
    }

    protected static (string, string, string)[] ReadMessage_arsssz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arsssz(ref reader);
    }

    protected static bool ReadMessage_b(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadBool();

    /// <summary>
    /// Decodes an array of the eight-field struct described at ReadType_rrsozrsozrsoziiassusauz.
    /// </summary>
    protected static ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))[] ReadMessage_arrsozrsozrsoziiassusauz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arrsozrsozrsoziiassusauz(ref reader);
    }

    protected static ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[])) ReadMessage_rrsozrsozrsoziiassusauz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_rrsozrsozrsoziiassusauz(ref reader);
    }

    protected static (int, int, int, int) ReadMessage_riiiiz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_riiiiz(ref reader);
    }

    /// <summary>
    /// Both ints are read inside one tuple expression. C# evaluates tuple elements left to right,
    /// which keeps them in wire order.
    /// </summary>
    protected static (int, int) ReadMessage_ii(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadInt32(), reader.ReadInt32());
    }

    protected static short ReadMessage_n(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadInt16();

    protected static double ReadMessage_d(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadDouble();

    /// <summary>
    /// Decodes an array of seven-field structs; the layout is given at
    /// ReadType_rsouuariisizurbbbzz.
    /// </summary>
    protected static (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))[] ReadMessage_arsouuariisizurbbbzz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arsouuariisizurbbbzz(ref reader);
    }

    protected static (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool)) ReadMessage_rsouuariisizurbbbzz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_rsouuariisizurbbbzz(ref reader);
    }

    protected static ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] ReadMessage_arrsozirsozibz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arrsozirsozibz(ref reader);
    }

    protected static short ReadMessage_v_n(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("n");
        return reader.ReadInt16();
    }

    protected static (string, string)[] ReadMessage_arssz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_arssz(ref reader);
    }

    protected static (string, string) ReadMessage_ss(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadString(), reader.ReadString());
    }

    protected static int[] ReadMessage_ai(Message message, AccessibilityBaseObject _)
                => message.GetBodyReader().ReadArrayOfInt32();

    /// <summary>
    /// Six values are read in one tuple, evaluated left to right. The tuple order must therefore
    /// match the body exactly: a bool, four ints, then a bool.
    /// </summary>
    protected static (bool, int, int, int, int, bool) ReadMessage_biiiib(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadBool(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadBool());
    }

    protected static (bool, int, int, int, int) ReadMessage_biiii(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadBool(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
    }

    /// <summary>
    /// The variant's signature "(ii)" is consumed before its struct of two ints is read.
    /// </summary>
    protected static (int, int) ReadMessage_v_riiz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(ii)");
        return ReadType_riiz(ref reader);
    }

    protected static (string, int, int) ReadMessage_sii(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadString(), reader.ReadInt32(), reader.ReadInt32());
    }

    /// <summary>
    /// The dictionary has to be read before the two ints, because the reader only moves forward
    /// through the body.
    /// </summary>
    protected static (Dictionary<string, string>, int, int) ReadMessage_aessii(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (ReadType_aess(ref reader), reader.ReadInt32(), reader.ReadInt32());
    }

    protected static (int, int, int, int) ReadMessage_iiii(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return (reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
    }

    /// <summary>
    /// Each element ends in a VariantValue, so each entry can carry a value of a different type.
    /// </summary>
    protected static (int, int, string, VariantValue)[] ReadMessage_ariisvz(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadType_ariisvz(ref reader);
    }

    protected static double ReadMessage_v_d(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("d");
        return reader.ReadDouble();
    }

    /// <summary>
    /// Struct readers consume their fields in order and return them as a tuple. Passing the reader
    /// by ref advances the caller's reader, so the caller continues right after the struct.
    /// </summary>
    protected static (string, ObjectPath) ReadType_rsoz(ref Reader reader)
        => (reader.ReadString(), reader.ReadObjectPath());


    protected static (int, int) ReadType_riiz(ref Reader reader)
        => (reader.ReadInt32(), reader.ReadInt32());

    /// <summary>
    /// ReadArrayStart returns the position where the array ends, and HasNext turns false once that
    /// point is reached. So each loop pass consumes exactly one struct, and an empty array yields
    /// an empty result. For example, entries ("a", /x) and ("b", /y) give a two-element array in
    /// body order.
    /// </summary>
    protected static (string, ObjectPath)[] ReadType_arsoz(ref Reader reader)
    {
        var value = new List<(string, ObjectPath)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rsoz(ref reader));
        }
        return value.ToArray();
    }

    /// <summary>
    /// Each outer element is read by ReadType_ruarsozz, which runs the inner array loop of
    /// ReadType_arsoz, so the nesting of the loops follows the nesting of the signature.
    /// </summary>
    protected static (uint, (string, ObjectPath)[])[] ReadType_aruarsozz(ref Reader reader)
    {
        var value = new List<(uint, (string, ObjectPath)[])>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_ruarsozz(ref reader));
        }
        return value.ToArray();
    }

    protected static (uint, (string, ObjectPath)[]) ReadType_ruarsozz(ref Reader reader)
        => (reader.ReadUInt32(), ReadType_arsoz(ref reader));

    /// <summary>
    /// ReadDictionaryStart gives an end position just as arrays do, and keys and values are then
    /// read in pairs. Because the indexer assigns each value, a repeated key keeps its last value:
    /// entries ("k","1"),("k","2") leave k mapped to "2". An empty dictionary yields an empty
    /// Dictionary.
    /// </summary>
    protected static Dictionary<string, string> ReadType_aess(ref Reader reader)
    {
        var value = new Dictionary<string, string>();
        var dictEnd = reader.ReadDictionaryStart();
        while (reader.HasNext(dictEnd))
        {
            var dictEntryKey = reader.ReadString();
            var dictEntryValue = reader.ReadString();
            value[dictEntryKey] = dictEntryValue;
        }
        return value;
    }

    protected static (string, string, string)[] ReadType_arsssz(ref Reader reader)
    {
        var value = new List<(string, string, string)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rsssz(ref reader));
        }
        return value.ToArray();
    }

    protected static (string, string, string) ReadType_rsssz(ref Reader reader)
        => (reader.ReadString(), reader.ReadString(), reader.ReadString());

    protected static ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))[] ReadType_arrsozrsozrsoziiassusauz(ref Reader reader)
    {
        var value = new List<((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rrsozrsozrsoziiassusauz(ref reader));
        }
        return value.ToArray();
    }

    /// <summary>
    /// The eight fields are three (string, object path) structs, two ints, a string array, a
    /// string, and a (uint, string, uint array) struct. For example, the body
    /// ("a",/p),("b",/q),("c",/r),1,2,["x"],"y",(3,"z",[4]) yields a tuple in exactly that order.
    /// Reordering any element here would misread everything after it.
    /// </summary>
    protected static ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[])) ReadType_rrsozrsozrsoziiassusauz(ref Reader reader)
        => (ReadType_rsoz(ref reader), ReadType_rsoz(ref reader), ReadType_rsoz(ref reader), reader.ReadInt32(), reader.ReadInt32(), reader.ReadArrayOfString(), reader.ReadString(), (reader.ReadUInt32(), reader.ReadString(), reader.ReadArrayOfUInt32()));

    protected static (int, int, int, int) ReadType_riiiiz(ref Reader reader)
        => (reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

    protected static (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))[] ReadType_arsouuariisizurbbbzz(ref Reader reader)
    {
        var value = new List<(string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rsouuariisizurbbbzz(ref reader));
        }
        return value.ToArray();
    }

    /// <summary>
    /// Reads a string, an object path, two uints, an array of (int, int, string, int) structs, a
    /// uint and a struct of three bools. The array and the bool struct are read by their own
    /// helpers.
    /// </summary>
    protected static (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool)) ReadType_rsouuariisizurbbbzz(ref Reader reader)
        => (reader.ReadString(), reader.ReadObjectPath(), reader.ReadUInt32(), reader.ReadUInt32(), ReadType_ariisiz(ref reader), reader.ReadUInt32(), ReadType_rbbbz(ref reader));

    protected static (int, int, string, int)[] ReadType_ariisiz(ref Reader reader)
    {
        var value = new List<(int, int, string, int)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_riisiz(ref reader));
        }
        return value.ToArray();
    }

    protected static (int, int, string, int) ReadType_riisiz(ref Reader reader)
        => (reader.ReadInt32(), reader.ReadInt32(), reader.ReadString(), reader.ReadInt32());

    protected static (bool, bool, bool) ReadType_rbbbz(ref Reader reader)
        => (reader.ReadBool(), reader.ReadBool(), reader.ReadBool());

    protected static ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] ReadType_arrsozirsozibz(ref Reader reader)
    {
        var value = new List<((string, ObjectPath), int, (string, ObjectPath), int, bool)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rrsozirsozibz(ref reader));
        }
        return value.ToArray();
    }

    /// <summary>
    /// Reads two (string, object path) structs, each followed by an int, and then a final bool.
    /// </summary>
    protected static ((string, ObjectPath), int, (string, ObjectPath), int, bool) ReadType_rrsozirsozibz(ref Reader reader)
        => (ReadType_rsoz(ref reader), reader.ReadInt32(), ReadType_rsoz(ref reader), reader.ReadInt32(), reader.ReadBool());

    protected static (string, string)[] ReadType_arssz(ref Reader reader)
    {
        var value = new List<(string, string)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_rssz(ref reader));
        }
        return value.ToArray();
    }

    protected static (string, string) ReadType_rssz(ref Reader reader)
        => (reader.ReadString(), reader.ReadString());

    protected static (int, int, string, VariantValue)[] ReadType_ariisvz(ref Reader reader)
    {
        var value = new List<(int, int, string, VariantValue)>();
        var arrayWithLengthEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayWithLengthEnd))
        {
            value.Add(ReadType_riisvz(ref reader));
        }
        return value.ToArray();
    }

    /// <summary>
    /// ReadVariantValue reads the variant's own signature and value together, so this reader needs
    /// no separate signature step.
    /// </summary>
    protected static (int, int, string, VariantValue) ReadType_riisvz(ref Reader reader)
        => (reader.ReadInt32(), reader.ReadInt32(), reader.ReadString(), reader.ReadVariantValue());

    /// <summary>
    /// The writers mirror the readers. WriteStructureStart pads to the 8-byte boundary that D-Bus
    /// requires for a struct. There is no matching end call, because a struct has no end marker on
    /// the wire and the fields written next simply follow.
    /// </summary>
    protected static void WriteType_rsoz(ref MessageWriter writer, (string, ObjectPath) value)
    {
        writer.WriteStructureStart();
        writer.WriteString(value.Item1);
        writer.WriteObjectPath(value.Item2);
    }

    /// <summary>
    /// Writes an int array, an int, a string dictionary, an int, an int array, an int and a string
    /// array, followed by the final pair. The calls run in this order because it is the wire order.
    /// </summary>
    protected static void WriteType_raiiaessiaiiasibz(ref MessageWriter writer, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) value)
    {
        writer.WriteStructureStart();
        writer.WriteArray(value.Item1);
        writer.WriteInt32(value.Item2);
        WriteType_aess(ref writer, value.Item3);
        writer.WriteInt32(value.Item4);
        writer.WriteArray(value.Item5);
        writer.WriteInt32(value.Item6);
        writer.WriteArray(value.Item7);
        // The eighth element is the nested pair that ends the struct: its int, then its bool.
        writer.WriteInt32(value.Item8.Item1);
        writer.WriteBool(value.Item8.Item2);
    }

    /// <summary>
    /// The state returned by WriteDictionaryStart is handed to WriteDictionaryEnd. This lets the
    /// writer fill in the dictionary's byte length, which comes before the entries on the wire,
    /// once the entries are written. An empty dictionary still produces a valid zero-length
    /// dictionary.
    /// </summary>
    protected static void WriteType_aess(ref MessageWriter writer, Dictionary<string, string> value)
    {
        var dictWriteState = writer.WriteDictionaryStart();
        foreach (var dictEntry in value)
        {
            // Each entry is started separately so it gets the alignment a dictionary entry needs
            // before its key and value.
            writer.WriteDictionaryEntryStart();
            writer.WriteString(dictEntry.Key);
            writer.WriteString(dictEntry.Value);
        }
        writer.WriteDictionaryEnd(dictWriteState);
    }

    /// <summary>
    /// Uses the same start and end pattern as the dictionary writer. Each element is written as a
    /// struct by WriteType_riisiz, and an empty array produces a zero-length array.
    /// </summary>
    protected static void WriteType_ariisiz(ref MessageWriter writer, (int, int, string, int)[] value)
    {
        var arrayWriteState = writer.WriteArrayStart(DBusType.Struct);
        foreach (var arrayEntry in value)
        {
            WriteType_riisiz(ref writer, arrayEntry);
        }
        writer.WriteArrayEnd(arrayWriteState);
    }

    protected static void WriteType_riisiz(ref MessageWriter writer, (int, int, string, int) value)
    {
        writer.WriteStructureStart();
        writer.WriteInt32(value.Item1);
        writer.WriteInt32(value.Item2);
        writer.WriteString(value.Item3);
        writer.WriteInt32(value.Item4);
    }

    protected static void WriteType_rbbbz(ref MessageWriter writer, (bool, bool, bool) value)
    {
        writer.WriteStructureStart();
        writer.WriteBool(value.Item1);
        writer.WriteBool(value.Item2);
        writer.WriteBool(value.Item3);
    }

    /// <summary>
    /// Writes a seven-field struct: uint, int, uint, uint, int, string and bool, in that order.
    /// </summary>
    protected static void WriteType_ruiuuisbz(ref MessageWriter writer, (uint, int, uint, uint, int, string, bool) value)
    {
        writer.WriteStructureStart();
        writer.WriteUInt32(value.Item1);
        writer.WriteInt32(value.Item2);
        writer.WriteUInt32(value.Item3);
        writer.WriteUInt32(value.Item4);
        writer.WriteInt32(value.Item5);
        writer.WriteString(value.Item6);
        writer.WriteBool(value.Item7);
    }

    /// <summary>
    /// Each element is written by WriteType_rrsozirsozibz, which itself nests two WriteType_rsoz
    /// structs.
    /// </summary>
    protected static void WriteType_arrsozirsozibz(ref MessageWriter writer, ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] value)
    {
        var arrayWriteState = writer.WriteArrayStart(DBusType.Struct);
        foreach (var arrayEntry in value)
        {
            WriteType_rrsozirsozibz(ref writer, arrayEntry);
        }
        writer.WriteArrayEnd(arrayWriteState);
    }

    protected static void WriteType_rrsozirsozibz(ref MessageWriter writer, ((string, ObjectPath), int, (string, ObjectPath), int, bool) value)
    {
        writer.WriteStructureStart();
        // The nested struct starts its own alignment, so padding can appear between the outer
        // struct start and this first field.
        WriteType_rsoz(ref writer, value.Item1);
        writer.WriteInt32(value.Item2);
        WriteType_rsoz(ref writer, value.Item3);
        writer.WriteInt32(value.Item4);
        writer.WriteBool(value.Item5);
    }

    /// <summary>
    /// The write-side counterpart of ReadType_riiz: two ints inside one aligned struct.
    /// </summary>
    protected static void WriteType_riiz(ref MessageWriter writer, (int, int) value)
    {
        writer.WriteStructureStart();
        writer.WriteInt32(value.Item1);
        writer.WriteInt32(value.Item2);
    }
}
