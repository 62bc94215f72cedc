namespace VALVINOR.XPath.Enums
{
    /// <summary>
    /// How an attribute predicate compares: @Name='v', @Name!='v', contains(@Name,'v') or
    /// starts-with(@Name,'v').
    /// </summary>
    public enum XPathAttributeOperator
    {
        Equal,
        NotEqual,
        Contains,
        StartsWith
    }
}
