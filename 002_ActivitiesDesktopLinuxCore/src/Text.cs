/*
 * Exposes the accessibility text interface named by Interface as asynchronous calls against one
 * object path on a bus connection. Most public methods build a request with a matching private
 * Create…Message helper and send it through Connection.CallMethodAsync, along with a reply-reading
 * delegate and this instance as state. Each helper writes a method-call header carrying the
 * destination, path, interface, type signature and member name, then writes the arguments in
 * signature order. The CharacterCount and CaretOffset properties go through the standard
 * Properties interface instead. ReadProperties and ReadInvalidated decode property data both for a
 * full fetch and for change notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Holds no fields of its own; the connection, destination and path used by every request come
    /// from the base object, so one instance serves exactly one remote object.
    /// </summary>
    internal class Text : AccessibilityBaseObject, IText
    {
        /// <summary>
        /// Used in every method-call header and as the interface argument of property Get, GetAll,
        /// Set and change watching, so it must match the remote interface name exactly.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Text";

        public Text (AccessibilityBusConnection service, ObjectPath path) : base (service, path)
        {
        }

        /// <summary>
        /// Passes this as the state argument so the static-shaped lambda can cast it back to Text
        /// instead of capturing it, and the reply body is decoded as a string followed by two
        /// offsets.
        /// </summary>
        public Task<(string @String, int StartOffset, int EndOffset)> GetStringAtOffsetAsync (int offset, uint granularity)
                => Connection.CallMethodAsync<(string @String, int StartOffset, int EndOffset)> (CreateGetStringAtOffsetMessage (offset, granularity), (m, s) => ReadMessage_sii (m, (Text) s), this);

        /// <summary>
        /// The start and end offsets are sent unchanged; what the remote side does with reversed or
        /// out-of-range bounds is left to it.
        /// </summary>
        public Task<string> GetTextAsync (int startOffset, int endOffset)
                => Connection.CallMethodAsync<string> (CreateGetTextMessage (startOffset, endOffset), (m, s) => ReadMessage_s (m, (Text) s), this);

        public Task<bool> SetCaretOffsetAsync (int offset)
                => Connection.CallMethodAsync<bool> (CreateSetCaretOffsetMessage (offset), (m, s) => ReadMessage_b (m, (Text) s), this);

        /// <summary>
        /// The before, at and after variants share one request layout, an int offset followed by an
        /// unsigned boundary type, and one reply reader, so they differ only in the member name
        /// written into the header.
        /// </summary>
        public Task<(string @String, int StartOffset, int EndOffset)> GetTextBeforeOffsetAsync (int offset, uint type)
                => Connection.CallMethodAsync<(string @String, int StartOffset, int EndOffset)> (CreateGetTextBeforeOffsetMessage (offset, type), (m, s) => ReadMessage_sii (m, (Text) s), this);

        public Task<(string @String, int StartOffset, int EndOffset)> GetTextAtOffsetAsync (int offset, uint type)
                => Connection.CallMethodAsync<(string @String, int StartOffset, int EndOffset)> (CreateGetTextAtOffsetMessage (offset, type), (m, s) => ReadMessage_sii (m, (Text) s), this);

        public Task<(string @String, int StartOffset, int EndOffset)> GetTextAfterOffsetAsync (int offset, uint type)
                => Connection.CallMethodAsync<(string @String, int StartOffset, int EndOffset)> (CreateGetTextAfterOffsetMessage (offset, type), (m, s) => ReadMessage_sii (m, (Text) s), this);

        public Task<int> GetCharacterAtOffsetAsync (int offset)
                => Connection.CallMethodAsync<int> (CreateGetCharacterAtOffsetMessage (offset), (m, s) => ReadMessage_i (m, (Text) s), this);

        public Task<string> GetAttributeValueAsync (int offset, string attributeName)
                => Connection.CallMethodAsync<string> (CreateGetAttributeValueMessage (offset, attributeName), (m, s) => ReadMessage_s (m, (Text) s), this);

        /// <summary>
        /// Shares its reply reader with GetAttributeRunAsync, since both replies carry a
        /// string-to-string map followed by the start and end offsets of the run.
        /// </summary>
        public Task<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> GetAttributesAsync (int offset)
                => Connection.CallMethodAsync<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> (CreateGetAttributesMessage (offset), (m, s) => ReadMessage_aessii (m, (Text) s), this);

        /// <summary>
        /// Has no arguments, so its helper writes a header with a null signature and no body.
        /// </summary>
        public Task<Dictionary<string, string>> GetDefaultAttributesAsync ()
                => Connection.CallMethodAsync<Dictionary<string, string>> (CreateGetDefaultAttributesMessage (), (m, s) => ReadMessage_aess (m, (Text) s), this);

        /// <summary>
        /// Returns one box as X, Y, Width, Height; coordType is sent as an unsigned value and
        /// selects the coordinate frame on the remote side.
        /// </summary>
        public Task<(int X, int Y, int Width, int Height)> GetCharacterExtentsAsync (int offset, uint coordType)
                => Connection.CallMethodAsync<(int X, int Y, int Width, int Height)> (CreateGetCharacterExtentsMessage (offset, coordType), (m, s) => ReadMessage_iiii (m, (Text) s), this);

        public Task<int> GetOffsetAtPointAsync (int x, int y, uint coordType)
                => Connection.CallMethodAsync<int> (CreateGetOffsetAtPointMessage (x, y, coordType), (m, s) => ReadMessage_i (m, (Text) s), this);

        public Task<int> GetNSelectionsAsync ()
                => Connection.CallMethodAsync<int> (CreateGetNSelectionsMessage (), (m, s) => ReadMessage_i (m, (Text) s), this);

        public Task<(int StartOffset, int EndOffset)> GetSelectionAsync (int selectionNum)
                => Connection.CallMethodAsync<(int StartOffset, int EndOffset)> (CreateGetSelectionMessage (selectionNum), (m, s) => ReadMessage_ii (m, (Text) s), this);

        public Task<bool> AddSelectionAsync (int startOffset, int endOffset)
                => Connection.CallMethodAsync<bool> (CreateAddSelectionMessage (startOffset, endOffset), (m, s) => ReadMessage_b (m, (Text) s), this);

        public Task<bool> RemoveSelectionAsync (int selectionNum)
                => Connection.CallMethodAsync<bool> (CreateRemoveSelectionMessage (selectionNum), (m, s) => ReadMessage_b (m, (Text) s), this);

        public Task<bool> SetSelectionAsync (int selectionNum, int startOffset, int endOffset)
                => Connection.CallMethodAsync<bool> (CreateSetSelectionMessage (selectionNum, startOffset, endOffset), (m, s) => ReadMessage_b (m, (Text) s), this);

        public Task<(int X, int Y, int Width, int Height)> GetRangeExtentsAsync (int startOffset, int endOffset, uint coordType)
                => Connection.CallMethodAsync<(int X, int Y, int Width, int Height)> (CreateGetRangeExtentsMessage (startOffset, endOffset, coordType), (m, s) => ReadMessage_iiii (m, (Text) s), this);

        /// <summary>
        /// The reply is an array of structures, each holding two offsets, a string and a variant,
        /// and it is read as an array of tuples in that same order.
        /// </summary>
        public Task<(int StartOffset, int EndOffset, string Content, VariantValue VarType)[]> GetBoundedRangesAsync (int x, int y, int width, int height, uint coordType, uint xClipType, uint yClipType)
                => Connection.CallMethodAsync<(int StartOffset, int EndOffset, string Content, VariantValue VarType)[]> (CreateGetBoundedRangesMessage (x, y, width, height, coordType, xClipType, yClipType), (m, s) => ReadMessage_ariisvz (m, (Text) s), this);

        /// <summary>
        /// Unlike GetAttributesAsync, this sends an extra boolean, so the request signature is "ib"
        /// rather than "i".
        /// </summary>
        public Task<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> GetAttributeRunAsync (int offset, bool includeDefaults)
                => Connection.CallMethodAsync<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> (CreateGetAttributeRunMessage (offset, includeDefaults), (m, s) => ReadMessage_aessii (m, (Text) s), this);

        public Task<Dictionary<string, string>> GetDefaultAttributeSetAsync ()
                => Connection.CallMethodAsync<Dictionary<string, string>> (CreateGetDefaultAttributeSetMessage (), (m, s) => ReadMessage_aess (m, (Text) s), this);

        public Task<bool> ScrollSubstringToAsync (int startOffset, int endOffset, uint type)
                => Connection.CallMethodAsync<bool> (CreateScrollSubstringToMessage (startOffset, endOffset, type), (m, s) => ReadMessage_b (m, (Text) s), this);

        public Task<bool> ScrollSubstringToPointAsync (int startOffset, int endOffset, uint type, int x, int y)
                => Connection.CallMethodAsync<bool> (CreateScrollSubstringToPointMessage (startOffset, endOffset, type, x, y), (m, s) => ReadMessage_b (m, (Text) s), this);

        /// <summary>
        /// Uses the overload of CallMethodAsync without a reader, so the task completes without
        /// handing any reply value back to the caller.
        /// </summary>
        public Task SetCharacterCountAsync (int value)
                => Connection.CallMethodAsync (CreateSetCharacterCountMessage (value));

        /// <summary>
        /// Fetched through a property Get request rather than a Text method, and the reply is read
        /// as a variant holding an int.
        /// </summary>
        public Task<int> GetCharacterCountAsync ()
                => Connection.CallMethodAsync<int> (CreateGetPropertyMessage (Interface, "CharacterCount"), (m, s) => ReadMessage_v_i (m, (Text) s), this);

        /// <summary>
        /// Same path as GetCharacterCountAsync; only the property name passed to the Get request
        /// differs.
        /// </summary>
        public Task<int> GetCaretOffsetAsync ()
                => Connection.CallMethodAsync<int> (CreateGetPropertyMessage (Interface, "CaretOffset"), (m, s) => ReadMessage_v_i (m, (Text) s), this);

        /// <summary>
        /// Fetches all properties of this interface in one request and decodes the reply dictionary
        /// with ReadProperties, so names it does not know are skipped.
        /// </summary>
        public Task<TextProperties> GetPropertiesAsync ()
                => Connection.CallMethodAsync<TextProperties> (CreateGetAllPropertiesMessage (Interface), (m, s) => ReadMessage_TextProperties (m, (Text) s), this);

        /// <summary>
        /// Registers the handler through the base watcher, filtered to this interface; the returned
        /// IDisposable is what ends the subscription.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync (Action<Exception, PropertyChanges<TextProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
                => WatchPropertiesChangedAsync (Interface, (m, s) => ReadMessage_PropertyChanges_TextProperties (m, (Text) s), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Reads a dictionary of property name to variant from the current reader position and
        /// fills a fresh TextProperties, leaving the reader just past the dictionary. When
        /// changedList is given, each recognised name is appended, so a dictionary holding only
        /// CaretOffset yields a list of one entry.
        /// </summary>
        private static TextProperties ReadProperties (ref Reader reader, List<string>? changedList = null)
        {
            // Starts from default values, so a property missing from the dictionary keeps its
            // default and an empty dictionary returns an object with both properties unset.
            TextProperties props = new ();
            // Dictionary entries use struct alignment on the wire, which is why the array is
            // opened with DBusType.Struct even though its elements are key-value pairs.
            var headers = reader.ReadArrayStart (DBusType.Struct);

            // HasNext uses the position returned by ReadArrayStart to know where the array ends,
            // so each entry must be read completely for the loop to stay aligned.
            while (reader.HasNext (headers)) {
                // Each entry starts with its key; the switch then reads the value that follows it.
                switch (reader.ReadString ()) {
                case "CharacterCount":
                    // Consumes the variant's type signature before the value, because the value of
                    // a dictionary entry is a variant.
                    reader.ReadSignature ("i");
                    props.CharacterCount = reader.ReadInt32 ();
                    // If the same key appears twice, the later value wins and the name is appended
                    // twice.
                    changedList?.Add ("CharacterCount");
                    break;
                case "CaretOffset":
                    reader.ReadSignature ("i");
                    props.CaretOffset = reader.ReadInt32 ();
                    changedList?.Add ("CaretOffset");
                    break;
                // Names this class does not handle still need their variant consumed, or the next
                // key would be read from the middle of a value.
                default:
                    reader.ReadVariantValue ();
                    break;
                }
            }
            // The reader was passed by ref, so callers continue from the position after the
            // dictionary.
            return props;
        }

        /// <summary>
        /// The signature string must list exactly the types written after the header, in the same
        /// order; here "iu" matches one Int32 followed by one UInt32.
        /// </summary>
        private MessageBuffer CreateGetStringAtOffsetMessage (int Offset, uint Granularity)
        {
            var writer = Connection.GetMessageWriter ();
            // Named arguments let the header fields be given in any order; Service.Destination and
            // Path come from the base object.
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iu",
                member: "GetStringAtOffset");
            // Arguments are appended in the order the signature declares, offset first and
            // granularity second.
            writer.WriteInt32 (Offset);
            writer.WriteUInt32 (Granularity);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Signature "ii" covers the two offsets written below, start before end.
        /// </summary>
        private MessageBuffer CreateGetTextMessage (int StartOffset, int EndOffset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "ii",
                member: "GetText");
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// A single Int32 argument, so the signature is just "i".
        /// </summary>
        private MessageBuffer CreateSetCaretOffsetMessage (int Offset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "SetCaretOffset");
            writer.WriteInt32 (Offset);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetTextBeforeOffsetMessage (int Offset, uint Type)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iu",
                member: "GetTextBeforeOffset");
            writer.WriteInt32 (Offset);
            writer.WriteUInt32 (Type);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetTextAtOffsetMessage (int Offset, uint Type)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iu",
                member: "GetTextAtOffset");
            writer.WriteInt32 (Offset);
            writer.WriteUInt32 (Type);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetTextAfterOffsetMessage (int Offset, uint Type)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iu",
                member: "GetTextAfterOffset");
            writer.WriteInt32 (Offset);
            writer.WriteUInt32 (Type);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetCharacterAtOffsetMessage (int Offset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetCharacterAtOffset");
            writer.WriteInt32 (Offset);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Signature "is" pairs the Int32 offset with the attribute name string, written in that
        /// order.
        /// </summary>
        private MessageBuffer CreateGetAttributeValueMessage (int Offset, string AttributeName)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "is",
                member: "GetAttributeValue");
            writer.WriteInt32 (Offset);
            writer.WriteString (AttributeName);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetAttributesMessage (int Offset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetAttributes");
            writer.WriteInt32 (Offset);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// A null signature tells the writer that the call carries no body, so nothing follows the
        /// header.
        /// </summary>
        private MessageBuffer CreateGetDefaultAttributesMessage ()
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: null,
                member: "GetDefaultAttributes");
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetCharacterExtentsMessage (int Offset, uint CoordType)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iu",
                member: "GetCharacterExtents");
            writer.WriteInt32 (Offset);
            writer.WriteUInt32 (CoordType);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// X and Y come before the coordinate type, matching "iiu".
        /// </summary>
        private MessageBuffer CreateGetOffsetAtPointMessage (int X, int Y, uint CoordType)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iiu",
                member: "GetOffsetAtPoint");
            writer.WriteInt32 (X);
            writer.WriteInt32 (Y);
            writer.WriteUInt32 (CoordType);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// No arguments, so the header uses a null signature and the message is created right after
        /// it.
        /// </summary>
        private MessageBuffer CreateGetNSelectionsMessage ()
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: null,
                member: "GetNSelections");
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetSelectionMessage (int SelectionNum)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "GetSelection");
            writer.WriteInt32 (SelectionNum);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateAddSelectionMessage (int StartOffset, int EndOffset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "ii",
                member: "AddSelection");
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateRemoveSelectionMessage (int SelectionNum)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "i",
                member: "RemoveSelection");
            writer.WriteInt32 (SelectionNum);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Three Int32 values in the order selection index, start, end, matching "iii".
        /// </summary>
        private MessageBuffer CreateSetSelectionMessage (int SelectionNum, int StartOffset, int EndOffset)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iii",
                member: "SetSelection");
            writer.WriteInt32 (SelectionNum);
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetRangeExtentsMessage (int StartOffset, int EndOffset, uint CoordType)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iiu",
                member: "GetRangeExtents");
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            writer.WriteUInt32 (CoordType);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Seven arguments: four Int32 values for the rectangle followed by three UInt32 values,
        /// matching the "iiiiuuu" signature letter for letter.
        /// </summary>
        private MessageBuffer CreateGetBoundedRangesMessage (int X, int Y, int Width, int Height, uint CoordType, uint XClipType, uint YClipType)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iiiiuuu",
                member: "GetBoundedRanges");
            writer.WriteInt32 (X);
            writer.WriteInt32 (Y);
            writer.WriteInt32 (Width);
            writer.WriteInt32 (Height);
            writer.WriteUInt32 (CoordType);
            writer.WriteUInt32 (XClipType);
            writer.WriteUInt32 (YClipType);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Signature "ib" pairs the offset with a boolean.
        /// </summary>
        private MessageBuffer CreateGetAttributeRunMessage (int Offset, bool IncludeDefaults)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "ib",
                member: "GetAttributeRun");
            writer.WriteInt32 (Offset);
            // Written as a bus boolean, matching the "b" in the signature.
            writer.WriteBool (IncludeDefaults);
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateGetDefaultAttributeSetMessage ()
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: null,
                member: "GetDefaultAttributeSet");
            return writer.CreateMessage ();
        }

        private MessageBuffer CreateScrollSubstringToMessage (int StartOffset, int EndOffset, uint Type)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iiu",
                member: "ScrollSubstringTo");
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            writer.WriteUInt32 (Type);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// The unsigned type sits between the offsets and the point, so the order of the writes
        /// must follow "iiuii" exactly.
        /// </summary>
        private MessageBuffer CreateScrollSubstringToPointMessage (int StartOffset, int EndOffset, uint Type, int X, int Y)
        {
            var writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                signature: "iiuii",
                member: "ScrollSubstringToPoint");
            writer.WriteInt32 (StartOffset);
            writer.WriteInt32 (EndOffset);
            writer.WriteUInt32 (Type);
            writer.WriteInt32 (X);
            writer.WriteInt32 (Y);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// Builds a property Set request on the standard Properties interface rather than a call on
        /// this interface.
        /// </summary>
        private MessageBuffer CreateSetCharacterCountMessage (int value)
        {
            var writer = Connection.GetMessageWriter ();
            // Signature "ssv" is interface name, property name, then a variant holding the new
            // value.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv");
            // The first string names the interface that owns the property, not the interface being
            // called.
            writer.WriteString (Interface);
            writer.WriteString ("CharacterCount");
            // A variant is written as its own type signature followed by the value, so "i" here
            // must match the WriteInt32 that follows.
            writer.WriteSignature ("i");
            writer.WriteInt32 (value);
            return writer.CreateMessage ();
        }

        /// <summary>
        /// The unused Text parameter only fits the reader delegate shape used by CallMethodAsync.
        /// </summary>
        internal static TextProperties ReadMessage_TextProperties (Message message, Text _)
        {
            // The GetAll reply body is the property dictionary itself, so ReadProperties can start
            // at the beginning.
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        /// <summary>
        /// Decodes a properties-changed notification whose body is an interface name, a dictionary
        /// of changed values and an array of invalidated names.
        /// </summary>
        internal static PropertyChanges<TextProperties> ReadMessage_PropertyChanges_TextProperties (Message message, Text _)
        {
            var reader = message.GetBodyReader();
            // Skips the interface name; filtering to this interface is left to the watcher
            // registration.
            reader.ReadString();
            // Collects the names ReadProperties recognises so the result lists which properties
            // actually changed.
            List<string> changedList = new ();

            // C# evaluates arguments left to right, so the dictionary is read and changedList
            // filled before ToArray runs, and the reader has moved past the dictionary before
            // ReadInvalidated starts on the invalidated array.
            return new PropertyChanges<TextProperties> (ReadProperties (ref reader, changedList), changedList.ToArray (), ReadInvalidated (ref reader));
        }

        /// <summary>
        /// Reads the invalidated-names array and keeps only the two names this class knows; for an
        /// array of CaretOffset and another name it returns just CaretOffset.
        /// </summary>
        internal static string[] ReadInvalidated (ref Reader reader)
        {
            // Stays null while the array is empty, so no list is allocated when nothing was
            // invalidated.
            List<string>? invalidList = null;
            var headers = reader.ReadArrayStart (DBusType.String);
            while (reader.HasNext (headers)) {
                // Allocated on the first element even if that element turns out to be an unknown
                // name.
                if (invalidList == null)
                    invalidList = new ();
                // Unknown names are still consumed by ReadString, which keeps the loop aligned
                // with the array.
                switch (reader.ReadString ()) {
                case "CharacterCount":
                    invalidList.Add ("CharacterCount");
                    break;
                case "CaretOffset":
                    invalidList.Add ("CaretOffset");
                    break;
                }
            }
            // Returns a shared empty array when nothing was collected, so callers never receive
            // null.
            return invalidList?.ToArray () ?? Array.Empty<string> ();
        }
    }
}
