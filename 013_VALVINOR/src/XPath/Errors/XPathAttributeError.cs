namespace VALVINOR.XPath.Errors
{
    /// <summary>
    /// A problem found in one attribute of one XPath node, for the XPath editor to show.
    /// </summary>
    public class XPathAttributeError
    {
        public XPathAttributeError(XPathNode node, XPathAttribute attribute, string message)
        {
            Node = node;
            Attribute = attribute;
            Message = message;
        }

        public XPathNode Node { get; }

        public XPathAttribute Attribute { get; }

        public string Message { get; }
    }
}
