/*
 * Sends the accessibility Collection calls that search an element tree for objects matching a
 * rule, plus the call that asks for the active descendant. Each public method pairs a private
 * builder with a reply reader from the base class. The builder writes the method header and then
 * every argument in the order its D-Bus signature lists them. The reader yields (string, object
 * path) pairs, and the instance is handed over as call state and cast back inside the reader
 * lambda. All three searches write the rule through one shared helper and differ only in the start
 * object, tree order and scope flag placed around it.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

/// <summary>
///   Collection class.
///
///   Provides support for recognition and filtering of groups of accessible objects based on the accessible faceted attributes.
///   The interface enables limits on the number, sorting, and hierarchical traversal of the results set of objects matching all
///   criteria specified.
/// </summary>
internal class Collection : AccessibilityBaseObject
{
    // ReSharper disable once InconsistentNaming
    public new const string Interface = "org.a11y.atspi.Collection";

    /// <summary>
    /// Passes the connection and object path to the base. Every message built below is addressed to
    /// Service.Destination at Path, under this class's Interface, which hides the base constant of
    /// the same name.
    /// </summary>
    public Collection(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
    {
    }

    /// <summary>
    ///  Search for objects starting from the root (or accessible passed to the CollectionMatchRule).
    ///
    ///  Return list of object path sorted by sortby
    /// </summary>
    /// <param name="rule">Matching rule. Any empty field is ignored</param>
    /// <param name="sortby">Sorting order for results: use enum NaturalReadingOrder, MatchingOrder, InvertedNatureReadingOrder, ReverseMatchingOrder.</param>
    /// <param name="count">Maximum number of results</param>
    /// <param name="traverse">recursively search throughout the application accessible tree</param>
    public Task<(string, ObjectPath)[]> GetMatchesAsync((int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, int count, bool traverse)
         => Connection.CallMethodAsync(CreateMessage_raiiaessiaiiasibz(rule, sortby, count, traverse),
                                      (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  Search for objects starting from currentObject.
    ///
    ///  Return list of object path sorted by sortby
    /// </summary>
    /// <param name="currentObject">start point of the search</param>
    /// <param name="rule">Matching rule. Any empty field is ignored</param>
    /// <param name="sortby">Sorting order for results: use enum NaturalReadingOrder, MatchingOrder, InvertedNatureReadingOrder, ReverseMatchingOrder.</param>
    /// <param name="tree">When tree=TraversalOrder.Inorder, the root node in the accessible tree is considered to be a part of the matching set, subject to the sortby and count criteria;
    /// it will not be considered as an ancestor, regardless of the traversal direction. When tree=TraversalOrder.RestrictAncestors and traverse and backward both equal true, the
    /// results will include potential ancestors of the root (i.e. any object that matches the rule, regardless of whether it is actually an ancestor).</param>
    /// <param name="limitScope">Restricts the search to the descendants (or ancestors) of the accessible within the collection which is the child of this Collection.</param>
    /// <param name="count">Maximum number of results</param>
    /// <param name="traverse">recursively search throughout the application accessible tree</param>
    public Task<(string, ObjectPath)[]> GetMatchesToAsync(ObjectPath currentObject,
                                                          (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, bool limitScope, int count, bool traverse)
        => Connection.CallMethodAsync(CreateMessage_oraiiaessiaiiasibz(currentObject, rule, sortby, tree, limitScope, count, traverse),
                                      (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  Search for objects starting from currentObject.
    ///
    ///  Return list of object path sorted by sortby
    /// </summary>
    /// <param name="currentObject">Start point. This accessible is not review for match, only its child (depending the traverse value)</param>
    /// <param name="rule">Matching rule. Any empty field is ignored</param>
    /// <param name="sortby">Sorting order for results: use enum NaturalReadingOrder, MatchingOrder, InvertedNatureReadingOrder, ReverseMatchingOrder.</param>
    /// <param name="tree">When tree=TraversalOrder.Inorder, the root node in the accessible tree is considered to be a part of the matching set, subject to the sortby and count criteria;
    /// it will not be considered as an ancestor, regardless of the traversal direction. When tree=TraversalOrder.RestrictAncestors and traverse and backward both equal true, the
    /// results will include potential ancestors of the root (i.e. any object that matches the rule, regardless of whether it is actually an ancestor).</param>
    /// <param name="count">Maximum number of results</param>
    /// <param name="traverse">recursively search throughout the application accessible tree</param>
    public Task<(string, ObjectPath)[]> GetMatchesFromAsync(ObjectPath currentObject,
                                                            (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, int count, bool traverse)
        => Connection.CallMethodAsync(CreateMessage_oraiiaessiaiiasibz(currentObject, rule, sortby, tree, count, traverse),
                                      (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    ///  Returns the descendant that is currently active if the collection is a descendant manager; that is, if it implements the org.a11y.atspi.Selection
    ///  interface. Otherwise an exception is raised.
    /// </summary>
    /// <returns></returns>
    public Task<(string, ObjectPath)> GetActiveDescendantAsync()
        => Connection.CallMethodAsync(CreateMessage_(),
                                      (m, s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), this);

    /// <summary>
    /// Builds GetMatches. The rule tuple is the struct "(aiia{ss}iaiiasib)", in this order: state
    /// ids, state match type, attribute name-value map, attribute match type, role ids, role match
    /// type, interface names, then a nested pair of interface match type and invert flag that lines
    /// up with the struct's closing "ib". After the rule come sortby (uint32), count (int32) and
    /// traverse (bool).
    /// </summary>
    private MessageBuffer CreateMessage_raiiaessiaiiasibz(
        (int[] States, int StateMatchType, Dictionary<string, string>, int AttrMatchType, int[] Roles, int RoleMatchType, string[] Interfaces, (int InterfaceMatchType, bool Invert)) rule,
        uint sortby,
        int count,
        bool traverse)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        // The signature string declares the body layout, and every write below must follow it in
        // order and type. For example, writing count before sortby would put an int32 where "u" is
        // declared, so the receiver would decode the body against the wrong types.
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "(aiia{ss}iaiiasib)uib", member: "GetMatches");
        // Shared with both other builders, so all three searches send an identical rule layout.
        // The rule always follows any start path and comes before sortby.
        WriteType_raiiaessiaiiasibz(ref writer, rule);
        writer.WriteUInt32(sortby);
        // count is the only signed number in this call, matching the "i" in the signature, while
        // sortby is "u".
        writer.WriteInt32(count);
        writer.WriteBool(traverse);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds GetMatchesTo, whose body is "o(...)uubib": start path, rule, sortby, tree,
    /// limitScope, count, traverse. It shares its name with the next builder, and the compiler
    /// picks this one only when limitScope is passed, so that bool decides which remote method is
    /// called.
    /// </summary>
    private MessageBuffer CreateMessage_oraiiaessiaiiasibz(
        ObjectPath currentObject,
        (int[] States, int StateMatchType, Dictionary<string, string>, int AttrMatchType, int[] Roles, int RoleMatchType, string[] Interfaces, (int InterfaceMatchType, bool Invert)) rule,
        uint sortby,
        uint tree,
        bool limitScope,
        int count,
        bool traverse)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "o(aiia{ss}iaiiasib)uubib", member: "GetMatchesTo");
        // The start object is written before the rule, as the leading "o" in the signature
        // requires.
        writer.WriteObjectPath(currentObject);
        WriteType_raiiaessiaiiasibz(ref writer, rule);
        writer.WriteUInt32(sortby);
        writer.WriteUInt32(tree);
        // limitScope sits between tree and count, which is the "b" after "uu". GetMatchesFrom has
        // no such field.
        writer.WriteBool(limitScope);
        writer.WriteInt32(count);
        writer.WriteBool(traverse);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds GetMatchesFrom for GetMatchesFromAsync, using the GetMatchesTo layout minus
    /// limitScope, which gives "o(...)uuib". The two overloads differ by one bool, so adding a bool
    /// argument at the call site would select the GetMatchesTo builder instead.
    /// </summary>
    private MessageBuffer CreateMessage_oraiiaessiaiiasibz(
        ObjectPath currentObject,
        (int[] States, int StateMatchType, Dictionary<string, string>, int AttrMatchType, int[] Roles, int RoleMatchType, string[] Interfaces, (int InterfaceMatchType, bool Invert)) rule,
        uint sortby,
        uint tree,
        int count,
        bool traverse)
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, signature: "o(aiia{ss}iaiiasib)uuib", member: "GetMatchesFrom");
        writer.WriteObjectPath(currentObject);
        WriteType_raiiaessiaiiasibz(ref writer, rule);
        writer.WriteUInt32(sortby);
        writer.WriteUInt32(tree);
        writer.WriteInt32(count);
        writer.WriteBool(traverse);
        return writer.CreateMessage();
    }

    /// <summary>
    /// Builds GetActiveDescendant with no signature and no body. The reply is read by
    /// ReadMessage_rsoz as a single (string, object path) pair rather than an array.
    /// </summary>
    private MessageBuffer CreateMessage_()
    {
        MessageWriter writer = Connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetActiveDescendant");
        return writer.CreateMessage();
    }
}
