/*
 * Creates typed proxy objects for the accessibility interfaces exposed by one D-Bus peer.
 * AccessibilityBusConnection holds the shared Connection and the bus name (Destination) that its
 * proxies address. Each Create method pairs that factory object with an object path and returns a
 * new proxy, so every proxy made by one instance talks to the same peer over the same connection.
 * Code that takes IAccessibilityBusConnection can obtain proxies without naming the concrete
 * class.
 */
using System;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Some factory methods return an interface type (IAccessible, IAction, IComponent,
    /// IEditableText, IText) and the rest return concrete classes, so changing a return type here
    /// changes what callers may rely on.
    /// </summary>
    internal interface IAccessibilityBusConnection
    {
        Connection Connection { get; }
        string Destination { get; }
        IAccessible CreateAccessible(string path);
        IAction CreateAction(string path);
        Application CreateApplication(string path);
        Cache CreateCache(string path);
        Collection CreateCollection(string path);
        IComponent CreateComponent(string path);
        IEditableText CreateEditableText(string path);
        DeviceEventController CreateDeviceEventController(string path);
        DeviceEventListener CreateDeviceEventListener(string path);
        Document CreateDocument(string path);
        Hyperlink CreateHyperlink(string path);
        Hypertext CreateHypertext(string path);
        Image CreateImage(string path);
        Registry CreateRegistry(string path);
        Selection CreateSelection(string path);
        Socket CreateSocket(string path);
        Table CreateTable(string path);
        TableCell CreateTableCell(string path);
        IText CreateText(string path);
        Value CreateValue(string path);
    }

    internal class AccessibilityBusConnection : IAccessibilityBusConnection
    {
        public Connection Connection { get; }
        public string Destination { get; }

        /// <summary>
        /// No argument checks are made, and both values are stored as given. Proxies such as Value
        /// read them each time they build a message.
        /// </summary>
        public AccessibilityBusConnection(Connection connection, string destination)
        {
            Connection = connection;
            Destination = destination;
        }

        /// <summary>
        /// Each call builds a new proxy and nothing is cached, so two calls with the same path give
        /// distinct objects that address the same remote object.
        /// </summary>
        public IAccessible CreateAccessible(string path)
            => new Accessible(this, path);

        public IAction CreateAction(string path)
            => new Action(this, path);

        public Application CreateApplication(string path)
            => new Application(this, path);

        public Cache CreateCache(string path)
            => new Cache(this, path);

        public Collection CreateCollection(string path)
            => new Collection(this, path);

        public IComponent CreateComponent(string path)
            => new Component(this, path);

        public IEditableText CreateEditableText(string path)
            => new EditableText(this, path);

        public DeviceEventController CreateDeviceEventController(string path)
            => new DeviceEventController(this, path);

        public DeviceEventListener CreateDeviceEventListener(string path)
            => new DeviceEventListener(this, path);

        public Document CreateDocument(string path)
            => new Document(this, path);

        public Hyperlink CreateHyperlink(string path)
            => new Hyperlink(this, path);

        public Hypertext CreateHypertext(string path)
            => new Hypertext(this, path);

        public Image CreateImage(string path)
            => new Image(this, path);

        public Registry CreateRegistry(string path)
            => new Registry(this, path);

        public Selection CreateSelection(string path)
            => new Selection(this, path);

        public Socket CreateSocket(string path)
            => new Socket(this, path);

        public Table CreateTable(string path)
            => new Table(this, path);

        public TableCell CreateTableCell(string path)
            => new TableCell(this, path);

        public IText CreateText(string path)
            => new Text(this, path);

        public Value CreateValue(string path)
            => new Value(this, path);
    }
}
