/*
 * Wraps the accessibility Image interface of one remote object over D-Bus. Each public method
 * builds a method-call message for Service.Destination and Path and sends it through
 * Connection.CallMethodAsync. Where a reply is expected, a reader turns the message body into a
 * tuple, a string or an ImageProperties. The two properties are read through the shared Get/GetAll
 * helpers and written with Properties.Set messages built here. ReadProperties and ReadInvalidates
 * decode the name/variant and name-list parts that GetAll replies and PropertiesChanged signals
 * share.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Image : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Image";
        public Image(AccessibilityBusConnection service, ObjectPath path) : base(service, path) { }
        /// <summary>
        /// coordType is sent unchanged as a D-Bus uint32, and the remote side decides what it
        /// means. ReadMessage_riiiiz decodes the reply into the x, y, width, height tuple. This
        /// object goes in as the state argument, so the reader lambda captures nothing.
        /// </summary>
        public Task<(int x, int y, int width, int height)> GetImageExtentsAsync(uint coordType)
        {
            return Connection.CallMethodAsync(CreateGetImageExtentsMessage(coordType), (Message m, object s) => ReadMessage_riiiiz(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateGetImageExtentsMessage(uint coordType)
            {
                // The writer is disposed when this local function ends, which is after
                // CreateMessage has already produced the buffer being returned.
                using var writer_ = Connection.GetMessageWriter();
                // Signature "u" must match the single WriteUInt32 below, or the remote side
                // receives a body that disagrees with its declared type.
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "u", member: "GetImageExtents");
                writer_.WriteUInt32(coordType);
                return writer_.CreateMessage();
            }
        }
        public Task<(int x, int y)> GetImagePositionAsync(uint coordType)
        {
            return Connection.CallMethodAsync(CreateGetImagePositionMessage(coordType), (Message m, object s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateGetImagePositionMessage(uint coordType)
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "u", member: "GetImagePosition");
                writer_.WriteUInt32(coordType);
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// The call has no arguments, so the header carries no signature. The two-int reply is read
        /// by the same ReadMessage_ii that GetImagePosition uses.
        /// </summary>
        public Task<(int width, int height)> GetImageSizeAsync()
        {
            return Connection.CallMethodAsync(CreateGetImageSizeMessage(), (Message m, object s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);

            MessageBuffer CreateGetImageSizeMessage()
            {
                using var writer_ = Connection.GetMessageWriter();
                writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetImageSize");
                return writer_.CreateMessage();
            }
        }
        /// <summary>
        /// Setters pass no reply reader, so the task only reports completion or a D-Bus error.
        /// </summary>
        public Task SetImageDescriptionAsync(string value)
               => Connection.CallMethodAsync(CreateSetImageDescriptionMessage(value));
        public Task SetImageLocaleAsync(string value)
               => Connection.CallMethodAsync(CreateSetImageLocaleMessage(value));
        /// <summary>
        /// Reads one property through the Properties Get helper, and ReadMessage_v_s unwraps the
        /// variant as a string.
        /// </summary>
        public Task<string> GetImageDescriptionAsync()
               => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ImageDescription"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
        public Task<string> GetImageLocaleAsync()
               => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ImageLocale"), (Message m, object s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s), this);
        /// <summary>
        /// Fetches every property in one call. Any name missing from the reply leaves the matching
        /// ImageProperties member at its default.
        /// </summary>
        public Task<ImageProperties> GetPropertiesAsync()
               => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object s) => ReadMessage_a_dict_sv_Image_ImageProperties(m, (AccessibilityBaseObject)s), this);
        /// <summary>
        /// Subscribes to property-change signals for this interface.
        /// ReadMessage_PropertyChanges_ImageProperties decodes each signal before the handler
        /// receives it.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception, PropertyChanges<ImageProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
               => WatchPropertiesChangedAsync(Interface, (Message m, object s) => ReadMessage_PropertyChanges_ImageProperties(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
        private MessageBuffer CreateSetImageDescriptionMessage(string value)
        {
            using var writer_ = Connection.GetMessageWriter();
            // The call goes to the standard Properties interface with the body (interface name,
            // property name, variant), which matches signature "ssv".
            writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", signature: "ssv", member: "Set");
            writer_.WriteString(Interface);
            writer_.WriteString("ImageDescription");
            // A variant is written as its own type signature followed by the value, so "s" here
            // must agree with the WriteString that follows.
            writer_.WriteSignature("s");
            writer_.WriteString(value);
            return writer_.CreateMessage();
        }
        private MessageBuffer CreateSetImageLocaleMessage(string value)
        {
            using var writer_ = Connection.GetMessageWriter();
            writer_.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", signature: "ssv", member: "Set");
            writer_.WriteString(Interface);
            writer_.WriteString("ImageLocale");
            writer_.WriteSignature("s");
            writer_.WriteString(value);
            return writer_.CreateMessage();
        }
        internal static ImageProperties ReadMessage_a_dict_sv_Image_ImageProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }
        internal static PropertyChanges<ImageProperties> ReadMessage_PropertyChanges_ImageProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // This field is read only to move the reader past the interface name to the
            // changed-properties array.
            reader.ReadString(); // discard interface-name
            List<string> changedList = new List<string>();
            // C# evaluates arguments left to right. ReadProperties therefore consumes the changed
            // entries and fills changedList before changedList.ToArray() and ReadInvalidates run.
            // Reordering these calls would read the body out of sequence.
            return new PropertyChanges<ImageProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadInvalidates(ref reader));
        }
        internal static string[] ReadInvalidates(ref Reader reader)
        {
            // Stays null until the first entry, so an empty array allocates no list. Names other
            // than the two known properties are read and dropped: ["ImageLocale", "Other"] yields
            // ["ImageLocale"].
            List<string> invalidatedList = null;
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(headersEnd))
            {
                invalidatedList ??= new List<string>();
                switch (reader.ReadString())
                {
                case "ImageDescription":
                    invalidatedList.Add("ImageDescription");
                    break;
                case "ImageLocale":
                    invalidatedList.Add("ImageLocale");
                    break;
                }
            }
            return invalidatedList?.ToArray() ?? System.Array.Empty<string>();
        }
        /// <summary>
        /// Entries are name/variant pairs. A known name has its variant signature checked and its
        /// value stored. An unknown name has its variant skipped, so the reader stays aligned for
        /// the next entry. If a name repeats, the later value wins and changedList records it
        /// twice. changedList is null for GetAll replies and non-null only when building
        /// PropertyChanges.
        /// </summary>
        private static ImageProperties ReadProperties(ref Reader reader, List<string> changedList = null)
        {
            var properties = new ImageProperties();
            var headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                var property = reader.ReadString();
                switch (property)
                {
                case "ImageDescription":
                    // The variant's signature must be "s" before its string is read into
                    // ImageDescription.
                    reader.ReadSignature("s");
                    properties.ImageDescription = reader.ReadString();
                    changedList?.Add("ImageDescription");
                    break;
                case "ImageLocale":
                    reader.ReadSignature("s");
                    properties.ImageLocale = reader.ReadString();
                    changedList?.Add("ImageLocale");
                    break;
                default:
                    reader.ReadVariantValue();
                    break;
                }
            }
            return properties;
        }
    }
}
