using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    // Proxies the bus factory can create but that no job calls yet: each one addresses its
    // object, and its interface's methods are added when a caller needs them.

    internal class DeviceEventController : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.DeviceEventController";
        public DeviceEventController(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
    }

    internal class DeviceEventListener : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.DeviceEventListener";
        public DeviceEventListener(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
    }

    internal class Document : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Document";
        public Document(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
    }

    internal class Hyperlink : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Hyperlink";
        public Hyperlink(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
    }

    internal class Hypertext : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Hypertext";
        public Hypertext(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}
    }
}
