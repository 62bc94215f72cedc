/*
 * Sends the accessibility Component calls for one element. These test whether a point lies inside
 * it, find the child at a point, and read or request its extents, position, size, layer, MDI
 * z-order, focus, alpha and scrolling. Each public method picks a private builder by argument
 * types, which writes the header and arguments in signature order, and a base-class reader
 * matching the method's return type. Several builders exist as two overloads, one fixed to a
 * member name and one taking signature and member as parameters, so which overload a caller
 * reaches decides which remote method runs. Every call goes to the destination and path given at
 * construction.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

/// <summary>
///   Component class.
///
///   The org.a11y.atspi.Component interface should be supported by any object instance which implements a rectangular region
///   that is rendered onto a display device or into a sub-region of a containing object or parent window. Not every object will
///   implement this interface but any object that implements a 2-dimensional rendering area of any sort should expose this
///   interface. In addition, any object which implements this interface should expose the org.a11y.atspi.Accessible interface
///   as well. Certain composite interfaces like Document or Window will also implement Component. This interface models a
///   rectangular surface on a one-layer display, where z-order (higher objects covering lower ones) is communicated implicitly
///   by the order of children reporting the objects are on top of their parent.
/// </summary>
internal class Component : AccessibilityBaseObject, IComponent
{
    // ReSharper disable once InconsistentNaming
    public new const string Interface = "org.a11y.atspi.Component";

    /// <summary>
    /// Passes the connection and object path to the base. Every builder below addresses
    /// Service.Destination at Path under this class's Interface, which hides the base constant.
    /// </summary>
    public Component(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
    {
    }

    /// <summary>
    ///  returns whether a given point is within an onscreen object's boundaries.
    /// </summary>
    /// <param name="x"> the horizontal component of the queried point. </param>
    /// <param name="y"> the vertical component of the queried point.</param>
    /// <param name="coordType">SPI_COORD_TYPE_SCREEN (0) or SPI_COORD_TYPE_WINDOW (1)
    /// determines whether the supplied coordinates are screen-relative or window-relative.</param>
    public Task<bool> ContainsAsync(int x, int y, uint coordType)
        // this method returns true or false values
        => Connection.CallMethodAsync(CreateMessage_iiu(x, y, coordType),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// returns the accessible child at a given a point, if any.
    /// </summary>
    /// <param name="x">the horizontal component of the queried point.</param>
    /// <param name="y">the vertical component of the queried point.</param>
    /// <param name="coordType">SPI_COORD_TYPE_SCREEN(0) or SPI_COORD_TYPE_WINDOW(1) determines whether the supplied coordinates are screen-relative or window-relative</param>
    /// <returns></returns>
    public Task<(string, ObjectPath)> GetAccessibleAtPointAsync(int x, int y, uint coordType)
        => Connection.CallMethodAsync(CreateMessage_iiu(x, y, coordType, "iiu", "GetAccessibleAtPoint"),
                                      (m, s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// /obtains an object's bounding box, in the canonical int type Rect, using (optionally) SPI_COORD_TYPE_SCREEN (0) or SPI_COORD_TYPE_WINDOW (1) coordinates.
    /// </summary>
    /// <param name="coordType">SPI_COORD_TYPE_SCREEN (0) or SPI_COORD_TYPE_WINDOW (1) determines whether the extents are screen-relative or parent window-relative.</param>
    public Task<(int x, int y, int w, int h)> GetExtentsAsync(uint coordType)
        => Connection.CallMethodAsync(CreateMessage_u(coordType),
                                      (m, s) => ReadMessage_riiiiz(m, (AccessibilityBaseObject)s), this);


    /// <summary>
    ///  obtains an object's x,y position, in the canonical pair of ints Point, using (optionally) SPI_COORD_TYPE_SCREEN (0) or SPI_COORD_TYPE_WINDOW (1) coordinates.
    /// </summary>
    /// <param name="coordType">SPI_COORD_TYPE_SCREEN (0) or SPI_COORD_TYPE_WINDOW (1) determines whether the extents are screen-relative or parent window-relative.</param>
    public Task<(int x, int y)> GetPositionAsync(uint coordType)
        => Connection.CallMethodAsync(CreateMessage_u(coordType, "u", "GetPosition"),
                                      (m, s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  obtains an object's width and height size using two ints in the canonical pair of ints type Size.
    /// </summary>
    public Task<(int x, int y)> GetSizeAsync()
        => Connection.CallMethodAsync(CreateMessage_(),
                                      (m, s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  Gets the layer reported for the specified accessible object.
    /// </summary>
    public Task<uint> GetLayerAsync()
        => Connection.CallMethodAsync(CreateMessage_("GetLayer"),
                                      (m, s) => ReadMessage_u(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  Gets the MDI z - order reported for the specified accessible object.
    /// </summary>
    public Task<short> GetMdizOrderAsync()
        => Connection.CallMethodAsync(CreateMessage_("GetMDIZOrder"),
                                      (m, s) => ReadMessage_n(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  attempts to grab keyboard focus.
    /// </summary>
    /// <returns>
    /// TRUE if a focus request is successful in gaining keyboard focus for the object, otherwise FALSE.
    /// </returns>
    public Task<bool> GrabFocusAsync()
        => Connection.CallMethodAsync(CreateMessage_("GrabFocus"),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// Requests GetAlpha with no arguments through the empty-body builder that takes a member name.
    /// The reply is a double, and no coordinate type is involved.
    /// </summary>
    public Task<double> GetAlphaAsync()
        => Connection.CallMethodAsync(CreateMessage_("GetAlpha"),
                                      (m, s) => ReadMessage_d(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  requests a resize of the object's on - screen representation.
    /// </summary>
    /// <param name = "x" >the horizontal component of the rectangular extent to be adopted.</param>
    /// <param name = "y" >the vertical component of the rectangular extent to be adopted.</param>
    /// <param name = "width" >the width extent to be adopted.</param>
    /// <param name = "height" >the height extent to be adopted.</param>
    /// <param name = "coordType" > SPI_COORD_TYPE_SCREEN(0) or SPI_COORD_TYPE_WINDOW(1) determines whether the specified extents are relative to the screen or the parent window</param>
    public Task<bool> SetExtentsAsync(int x, int y, int width, int height, uint coordType)
        => Connection.CallMethodAsync(CreateMessage_iiiiu(x, y, width, height, coordType),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// requests a repositioning  of the object's on - screen representation.
    /// </summary>
    /// <param name = "x" >the horizontal component of the position to move to.</param>
    /// <param name = "y" > the vertical component of the position to move to.</param>
    /// <param name = "coordType" > SPI_COORD_TYPE_SCREEN(0) or SPI_COORD_TYPE_WINDOW(1) determines whether the specified point is relative to the screen or the parent window</param>
    public Task<bool> SetPositionAsync(int x, int y, uint coordType)
        => Connection.CallMethodAsync(CreateMessage_iiu(x, y, coordType, "iiu", "SetPosition"),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// requests a resizing of the object's on - screen representation.
    /// </summary>
    /// <param name="width">the width extent to be adopted.</param>
    /// <param name="height"> the height extent to be adopted.</param>
    public Task<bool> SetSizeAsync(int width, int height)
        => Connection.CallMethodAsync(CreateMessage_ii(width, height),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// scroll the specified object onscreen such that it's fully visible
    /// </summary>
    public Task<bool> ScrollToAsync(uint type)
        => Connection.CallMethodAsync(CreateMessage_u(type, "u", "ScrollTo"),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// scroll the specified object so that the given point on the screen is at a particular position within it.
    /// If the implementing object is an item within a container that manages a virtual viewport within it such as a scroll pane, the scrolling is done so as to make the specified point of the item appear at the specified point of the scroll pane.
    /// This is useful when one wants to show where an item will be dragged to prior to the actual drop, or generally when one wants an item to appear at a specific onscreen position rather than simply ensuring it is visible.
    /// </summary>
    /// <param name="coordType">SPI_COORD_TYPE_SCREEN(0) or SPI_COORD_TYPE_WINDOW(1) determines whether the specified point is relative to the screen or the parent window</param>
    /// <param name="x">the horizontal component of the position to scroll to.</param>
    /// <param name="y">the vertical component of the position to scroll to.</param>
    public Task<bool> ScrollToPointAsync(uint coordType, int x, int y)
        => Connection.CallMethodAsync(CreateMessage_uii(coordType, x, y),
                                      (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);

    #region CreateMessage_*
    /// <summary>
    /// Always sends "Contains", and only ContainsAsync calls this three-argument overload.
    /// GetAccessibleAtPoint and SetPosition use the same int, int, uint body through the overload
    /// below, so dropping their signature and member arguments would send Contains instead.
    /// </summary>
    private MessageBuffer CreateMessage_iiu(int x, int y, uint coordType)
    {
        // Takes a writer from the connection. CreateMessage turns it into the buffer that
        // CallMethodAsync receives.
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "iiu", member: "Contains");
        writer.WriteInt32(x);
        writer.WriteInt32(y);
        // coordType comes last in this layout. ScrollToPoint puts it first, so the two cannot
        // share a builder.
        writer.WriteUInt32(coordType);
        return writer.CreateMessage();
    }
    /// <summary>
    /// The body is always int, int, uint whatever signature is passed, so callers must pass "iiu",
    /// and both do. Any other string would declare a layout that the written values do not follow.
    /// </summary>
    private MessageBuffer CreateMessage_iiu(int x, int y, uint coordType, string signature, string member)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: signature, member: member);
        writer.WriteInt32(x);
        writer.WriteInt32(y);
        writer.WriteUInt32(coordType);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Always sends "GetExtents" and is called only by GetExtentsAsync. Its reply is the four-int
    /// bounding box read into (x, y, width, height). GetPosition and ScrollTo go through the next
    /// overload instead.
    /// </summary>
    private MessageBuffer CreateMessage_u(uint coordType)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "u", member: "GetExtents");
        writer.WriteUInt32(coordType);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Used by GetPosition with a coordinate type and by ScrollTo with a scroll type. The parameter
    /// name coordType does not restrict the value, which is written as a plain uint32 either way.
    /// </summary>
    private MessageBuffer CreateMessage_u(uint coordType, string signature, string member)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: signature, member: member);
        writer.WriteUInt32(coordType);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Always sends "GetSize" with no body. The two ints returned are the width and height.
    /// </summary>
    private MessageBuffer CreateMessage_()
    {
        MessageWriter writer = Connection.GetMessageWriter();
        // No signature is given because the call carries no body.
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetSize");
        return writer.CreateMessage();
    }

    /// <summary>
    /// Empty-body builder for any member: GetLayer, GetMDIZOrder, GrabFocus and GetAlpha all pass
    /// their name here. The member string is sent exactly as written, so "GetMDIZOrder" must keep
    /// its capitals to match the remote method.
    /// </summary>
    private MessageBuffer CreateMessage_(string member)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: member);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds SetExtents with x, y, width, height and then coordType last, matching "iiiiu". The
    /// reply bool tells whether the request succeeded.
    /// </summary>
    private MessageBuffer CreateMessage_iiiiu(int x, int y, int width, int height, uint coordType)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "iiiiu", member: "SetExtents");
        writer.WriteInt32(x);
        writer.WriteInt32(y);
        writer.WriteInt32(width);
        writer.WriteInt32(height);
        writer.WriteUInt32(coordType);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds SetSize with only width and height and no coordinate type, matching "ii".
    /// </summary>
    private MessageBuffer CreateMessage_ii(int width, int height)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "ii", member: "SetSize");
        writer.WriteInt32(width);
        writer.WriteInt32(height);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds ScrollToPoint, whose argument order is coordType, x, y, the reverse of the "iiu"
    /// builders. ScrollToPointAsync takes its parameters in the same order, so callers pass the
    /// coordinate type first.
    /// </summary>
    private MessageBuffer CreateMessage_uii(uint coordType, int x, int y)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "uii", member: "ScrollToPoint");
        // Written first, as the leading "u" in "uii" requires.
        writer.WriteUInt32(coordType);
        writer.WriteInt32(x);
        writer.WriteInt32(y);
        return writer.CreateMessage();
    }
    #endregion

}
