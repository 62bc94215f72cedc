namespace VALVINOR.Enums
{
    /// <summary>
    /// Where a step property takes its value from. Expression and Variable both keep their text in
    /// StepPropertyValue.Expression; a Variable holds just the variable name.
    /// </summary>
    public enum StepPropertyValueDataType
    {
        Value,
        Expression,
        Variable,
        XPath
    }
}
